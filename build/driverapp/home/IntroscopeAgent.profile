# The agent's profile, read from the working folder (Java properties syntax).

# The name the agent registers under.
introscope.agent.agentName=driverapp

# The server the agent reports to.
introscope.agent.enterprisemanager.transport.tcp.host=127.0.0.1
introscope.agent.enterprisemanager.transport.tcp.port=5001

# Logging: the agent's messages go to the console and to the log file.
log4j.logger.IntroscopeAgent=INFO, console, logfile
log4j.appender.console=log4net.Appender.ConsoleAppender
log4j.appender.logfile=log4net.Appender.RollingFileAppender
log4j.appender.logfile.File=logs/IntroscopeAgent.log

# The extensions folder, beside driverapp.exe.
introscope.agent.ext.directory=ext

# The probe builder directives (a comma list of .pbd/.pbl files, beside the profile).
introscope.autoprobe.directivesFile=default.pbd,SQLAgent.pbd,LeakHunter.pbd,MapTracing.pbd,HttpHeaderDecorator.pbd,Correlation.pbd,EFAsync.pbd,WebServices.pbd,BizTrxHttp.pbd,AppMap.pbd,melsabex.MVC.pbd,SharePoint.pbd

# ChangeDetector (ChangeDetector.ext.dll): true starts it; its data sources are in the profile named
# below (beside this one), its state in the folder named by rootDir.
introscope.changeDetector.enable=false
introscope.changeDetector.profile=ChangeDetector-config.xml
introscope.changeDetector.rootDir=change_detector
introscope.changeDetector.agentName=CDAgent

# AppMap (AppMap.ext.dll): true starts its map stacks and oracle; the map levels (Class,
# MethodClass) its markers in AppMap.pbd may report on (none when unset).
introscope.agent.appmap.enabled=false
introscope.agent.appmap.levels.enabled=Class

# ARF trace reporter (ArfTraceReporter.ext.dll): true sends traces and metrics as JSON lines to the
# collector at collector.url (and only tracers of the common kind then run).
collector.enabled=false
collector.url=tcp://localhost:5005
