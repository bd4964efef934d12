using System;
using System.Reflection;
using System.Web;

namespace com.melsabex.introscope.agent.common.util
{
	/// <summary>
	/// Reflection helpers the tracers use to read the host's objects without binding to their
	/// types at compile time. Each returns null when the object or the member is missing.
	/// </summary>
	public static class Helper
	{
		private const BindingFlags kInstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>The value of the named property of the object (public or not).</summary>
		public static object GetProperty(object obj, string propertyName)
		{
			if (obj == null)
			{
				return null;
			}
			PropertyInfo property = obj.GetType().GetProperty(propertyName, kInstanceMembers);
			if (property == null || property.GetIndexParameters().Length != 0)
			{
				return null;
			}
			return property.GetValue(obj, null);
		}

		/// <summary>The value of the named field of the object, looked up through its base classes too.</summary>
		public static object GetField(object obj, string fieldName)
		{
			if (obj == null)
			{
				return null;
			}
			for (Type type = obj.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(fieldName, kInstanceMembers | BindingFlags.DeclaredOnly);
				if (field != null)
				{
					return field.GetValue(obj);
				}
			}
			return null;
		}

		/// <summary>The first attribute of the type (inherited ones too) whose type has the given full name.</summary>
		public static object GetAttribute(Type type, string attributeTypeName)
		{
			if (type == null)
			{
				return null;
			}
			object[] attributes = type.GetCustomAttributes(true);
			for (int i = 0; i < attributes.Length; i++)
			{
				if (attributes[i].GetType().FullName == attributeTypeName)
				{
					return attributes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The request's HttpContext from an argument of a traced method: the context itself, the
		/// context behind an HttpContextBase, else the current request's context.
		/// </summary>
		public static HttpContext GetHttpContext(object obj)
		{
			HttpContext context = obj as HttpContext;
			if (context != null)
			{
				return context;
			}
			HttpContextBase contextBase = obj as HttpContextBase;
			if (contextBase != null)
			{
				context = contextBase.GetService(typeof(HttpContext)) as HttpContext;
				if (context != null)
				{
					return context;
				}
			}
			return HttpContext.Current;
		}
	}
}
