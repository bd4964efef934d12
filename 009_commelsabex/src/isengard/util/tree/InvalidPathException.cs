/*
 * An Isengard exception that carries the path it reports, readable through getPath; the
 * parameterless constructor leaves that path null.
 */
using com.melsabex.isengard.util.tree;
using System;

namespace com.melsabex.isengard.util.tree
{
	
	public class InvalidPathException:IsengardException
	{
		private const long serialVersionUID = -7220995306729442212L;
		private System.String fPath;

        public InvalidPathException()
		{
		}

        public InvalidPathException(System.String path)
		{
			fPath = path;
		}
		
		public virtual System.String getPath()
		{
			return fPath;
		}
	}
}
