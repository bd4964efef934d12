/*
 * freeMemory calls AssertionGlue.unimplemented and returns 0; the constructor is private.
 */
namespace com.melsabex.dotnetglue.java.lang
{
   public class RuntimeGlue
   {
      private RuntimeGlue()
      {
      }

      public static long freeMemory()
      {
         AssertionGlue.unimplemented("RuntimeGlue::freeMemory");
         return 0;
      }
   }
}
