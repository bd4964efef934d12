/*
 * Keeps a module's class entries in two dictionaries from CacheFactory, one for TypeDef tokens and
 * one for all other tokens, and builds each entry the first time it is looked up.
 */
namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache  {

/**
 * A cache for .NET class info
 */
internal class ClassCache  {
    readonly ModuleInfo fOwningModule;

    readonly System.Collections.IDictionary fRefCache;

    readonly System.Collections.IDictionary fDefCache;

    public ClassCache(ModuleInfo owningModule)  {
        fOwningModule = owningModule;
        fRefCache = CacheFactory.createDictionaryCache();
        fDefCache = CacheFactory.createDictionaryCache();
    }

    public ModuleInfo getOwningModuleInfo() {
        return fOwningModule;
    }

    /// <summary>
    /// Empties both dictionaries; each entry is rebuilt, with fresh backend queries, the next time
    /// it is looked up.
    /// </summary>
    public void invalidateAllClasses()  {
        fDefCache.Clear();
        fRefCache.Clear();
    }

    public ClassInfo getClassInfo(uint classToken)  {
        bool isDef = classTokenIsDef(classToken);
        if (isDef) {
        return getClassDefInfo(classToken);
        }

        return getClassRefInfo(classToken);
    }

    public ClassDefInfo getClassDefInfo(uint classToken)  {
        ClassDefInfo retval = (ClassDefInfo) fDefCache[classToken];
        if (retval == null) {
        retval = new ClassDefInfo(this, classToken);
        fDefCache[classToken] = retval;
        }
        return retval;
    }

    /// <summary>
    /// Records a super class only on the first call for an entry; once one is stored,
    /// setSuperClassToken ignores any later token.
    /// </summary>
    public ClassDefInfo getClassDefInfo(uint classToken, uint superClassToken)  {
        ClassDefInfo retval = getClassDefInfo(classToken);
        retval.setSuperClassToken(superClassToken);
        return retval;
    }

    public ClassInfo getClassRefInfo(uint classToken)  {
        ClassInfo retval = (ClassInfo) fRefCache[classToken];
        if (retval == null) {
        retval = new ClassInfo(this, classToken);
        fRefCache[classToken] = retval;
        }
        return retval;
    }

  /// <summary>
  /// Worked example: 0x02000005 &amp; 0xff000000 is 0x02000000, and shifting right by 24 gives
  /// 0x02, so it is a def. The token 0x01000003 gives 0x01 and goes to the ref cache.
  /// </summary>
  public static bool classTokenIsDef(uint token) {
        uint kindOfToken = (token & 0xff000000) >> 24;
    return kindOfToken == 0x02;
  }
}
}
