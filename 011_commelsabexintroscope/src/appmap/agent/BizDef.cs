/*
 * Represents a business-transaction owner for the app map as a name plus a numeric id. It is built
 * either from an IBizTrx or from a raw name and id. The factories return one shared null object
 * when given a null input, and a second shared object stands for a delayed owner; callers test for
 * these with isNullInstance and isDelayedInstance. Equality and hashing both use name and id, so
 * two separately built instances with the same pair are interchangeable as keys in hashed
 * collections.
 */
namespace com.melsabex.introscope.appmap.agent;

using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.spec.server.appmap;
using com.melsabex.util;
using System;


public class BizDef : IAppMapOwner
{
    public virtual long getId()
    {
        return fId;
    }

    public virtual string getName()
    {
        return fBizName;
    }

    private BizDef(IBizTrx bizTrx)
    {
        if (bizTrx != null)
        {
            fBizName = bizTrx.getBizFullName();
            fId = bizTrx.getId();
        }
        else
        {
            fBizName = "Null";
            fId = 0L;
        }
    }

    private BizDef(string bizName, long id)
    {
        if (bizName != null)
        {
            fBizName = bizName;
            fId = id;
        }
        else
        {
            fBizName = "Null";
            fId = 0L;
        }
    }

    /// <summary>
    /// A null transaction yields the shared null object rather than a new one; any other call
    /// allocates a fresh instance, even for a transaction seen before.
    /// </summary>
    public static BizDef getInstance(IBizTrx bizTrx)
    {
        if (bizTrx == null)
        {
            return kNullBizDef;
        }
        return new BizDef(bizTrx);
    }

    public static BizDef getInstance(string bizName, long id)
    {
        if (bizName == null)
        {
            return kNullBizDef;
        }
        return new BizDef(bizName, id);
    }

    public static IAppMapOwner getNullInstance()
    {
        return kNullBizDef;
    }

    public override string ToString()
    {
        return "Owner: " + fBizName + "; type Business Transaction Component; id = " + fId;
    }

    /// <summary>
    /// This is a value comparison, so any BizDef named "Null" with id 0, for example one from
    /// getInstance("Null", 0), also counts as the null instance.
    /// </summary>
    public bool isNullInstance()
    {
        return Equals(kNullBizDef);
    }

    private static readonly BizDef kNullBizDef = new BizDef(null, 0L);
    private static readonly BizDef kDelayedBizDef = new BizDef("PostParamDelayed", -1L);
    private const string kDelayedBizName = "PostParamDelayed";
    private string fBizName;
    private long fId;

    public static IAppMapOwner getDelayedInstance()
    {
        return kDelayedBizDef;
    }

    /// <summary>
    /// This is a reference check: getInstance("PostParamDelayed", -1) builds an equal but distinct
    /// object, and that object returns false here.
    /// </summary>
    public bool isDelayedInstance()
    {
        return this == kDelayedBizDef;
    }

    public override bool Equals(object b)
    {
        if (b == null)
        {
            return false;
        }
        if (!(b is BizDef))
        {
            return false;
        }
        BizDef other = (BizDef)b;
        if (fBizName == null)
        {
            return other.fBizName == null;
        }
        return fBizName.Equals(other.fBizName) && fId == other.fId;
    }

    public override int GetHashCode()
    {
        int hash = 17;
        hash = HashCodeUtils.accumulateHashCode(hash, fBizName);
        hash = HashCodeUtils.accumulateHashCode(hash, fId);
        return hash;
    }
}
