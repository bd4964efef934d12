# Profile of the agent that SPMonitor starts in its own process (SPProperties publishes this path
# as com.melsabex.introscope.agentProfile); the farm metrics go through it.
introscope.agent.agentName=SPMonitor
introscope.agent.enterprisemanager.transport.tcp.host=127.0.0.1
introscope.agent.enterprisemanager.transport.tcp.port=5001
log4j.logger.IntroscopeAgent=INFO, console, logfile
log4j.appender.console=log4net.Appender.ConsoleAppender
log4j.appender.logfile=log4net.Appender.RollingFileAppender
log4j.appender.logfile.File=logs/SPMonitor.log
