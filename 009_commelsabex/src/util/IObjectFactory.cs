namespace com.melsabex.util
{
    /// <summary>For creating objects of a particular type which can be either shared or not.</summary>
    public interface IObjectFactory 
    {
        object instantiate();
    }
}
