/*
 * A prepared change, carried out by calling mutate.
 */
namespace com.melsabex.diagnos.cmp.mutate
{
	public interface IMutation
	{
	  void mutate();
	}
}
