/*
 * Pairs a sampled method's info with a mutable long score. Both are plain get/set properties with
 * no checks, the score starts at zero, and the method info can be replaced after construction.
 */
namespace com.melsabex.introscope.agent.profiling
{
  public class GapMethod
  {
    private long score;
    private TraceProfiler.SampledMethodInfo methodInfo;
    public GapMethod(TraceProfiler.SampledMethodInfo methodInfo)
    {
      this.methodInfo = methodInfo;
    }
    public long Score
    {
      get
      {
        return score;
      }
      set
      {
        score = value;
      }
    }
    public TraceProfiler.SampledMethodInfo MethodInfo
    {
      get
      {
        return methodInfo;
      }
      set
      {
        methodInfo = value;
      }
    }
  }
}
