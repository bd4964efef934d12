/*
 * getName calls AssertionGlue.unimplemented and returns null; the private constructor blocks
 * construction from outside.
 */
namespace com.melsabex.dotnetglue.java.lang
{
   public class PackageGlue
   {
      private PackageGlue()
      {
      }

      public string getName()
      {
         AssertionGlue.unimplemented("PackageGlue::getName");
         return null;
      }
   }
}
