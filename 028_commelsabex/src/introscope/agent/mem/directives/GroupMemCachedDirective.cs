/*
 * Turns a memory-cache directive record into a tracer-group setting and into text. The constructor
 * copies the line number, group name, active state and label from the MemCachedDirectiveInfo.
 * IDirective_applyToSettings declares the named group in the builder and either enables it or
 * locks it disabled. getText and getTextLines render the same two lines, SetFlag followed by
 * TurnOn or TurnOff, either as one string or as a list.
 */
using System;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.directives.parser;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.validate;

namespace com.melsabex.introscope.agent.mem.directives
{
public class GroupMemCachedDirective : IMemCachedDirective, IDirective, com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationImplementationConstants
{
  /// <summary>
  /// For an active flag X this yields "SetFlag: X\nTurnOn: X \n". The second line keeps a space
  /// before its newline, which the line-array form does not have.
  /// </summary>
  private static readonly string kTurnOnTextFormat = "SetFlag: {0}\n" +
                                                                                   "TurnOn: {0} \n";
  
  private static readonly string[] kTurnOnTextFormatLines = 
  {  "SetFlag: {0}",
     "TurnOn: {0}",
  };
  
  private static readonly string kTurnOffTextFormat = "SetFlag: {0}\n" +
                                                                                   "TurnOff: {0} \n";
  
  private static readonly string[] kTurnOffTextFormatLines = 
  {  "SetFlag: {0}",
     "TurnOff: {0}",
  };
  
  /// <summary>
  /// Localization key for the error raised when the stored group name is not a valid flag name.
  /// </summary>
  private const string kInvalidFlag = "Diagnos_Parsing_Invalid_Flag_Name_Key";

  
  internal int fLineNumber;
  internal string fFlagName;
  private bool fPermanent;

  private String fLabel;
  private bool fIsActive;

  public GroupMemCachedDirective(IClassSchemaPolicy policy, IModuleFeedbackChannel moduleFeedbackChannel, 
      MemCachedDirectiveInfo element)
  {
    this.fLineNumber = element.getLineNumber();
    this.fFlagName = element.getGroupName();
    this.fPermanent = element.isPermanent();
    this.fIsActive = element.isActive();
    this.fLabel = element.getLabel();
  }
  
  public virtual void IDirective_applyToSettings (CompilerSettingsBuilder builder)
  {
    TracerGroupBuilder tracerBuilder = null;
    try {
      // getFlagName parses the raw string, so an invalid name throws here. A null result skips the
      // builder entirely.
      if (this.getFlagName() != null) {
        tracerBuilder = builder.getTracerGroupBuilder(this.getFlagName());
        tracerBuilder.setDeclared(true);
        // Inactive groups are locked disabled rather than merely set to false.
        if ( fIsActive )
        {
           tracerBuilder.setEnabled(fIsActive);
        } else {
           tracerBuilder.lockDisabled();
        }
      }
  } catch(DGInvalidFlagNameException) {
    // Rethrows the parse failure as a validation error that carries the unparsed name.
    throw new ValidationException(
        new FormattedLocalizableMessage(kInvalidFlag, this.fFlagName));    
  }
  }
  
  private FlagName getFlagName()
  {
    return FlagName.getFlagName(this.fFlagName);
  }

  public virtual int IDirective_getLineNumber()
  {
    return fLineNumber;
  }

  public virtual String IDirective_getSource()
  {
    return "MemCache";
  }

  public virtual String getText()
  {
        if (fIsActive)
            return String.Format(kTurnOnTextFormat, fFlagName);
        else
            return String.Format(kTurnOffTextFormat, fFlagName);
  }

  /// <summary>
  /// Same content as getText, but without newlines or trailing spaces.
  /// </summary>
  public virtual ListGlue getTextLines()
  {
        ListGlue lines = new ArrayListGlue();
        
        if (fIsActive)
        {
            lines.add(String.Format(kTurnOnTextFormatLines[0],fFlagName));
            lines.add(String.Format(kTurnOnTextFormatLines[1],fFlagName));
        }
        else
        {
            lines.add(String.Format(kTurnOffTextFormatLines[0],fFlagName));
            lines.add(String.Format(kTurnOffTextFormatLines[1],fFlagName));
        }

        return lines;
    }

  public virtual String getLabel()
  {
    return fLabel;
  }
}
}
