/*
 * Base for business definition objects. The id, the description and the subclass values are kept
 * in the shared fields map under key strings, while ID params and attributes sit in their own
 * arrays. Subclasses read and write their values through fields and extend hasChanged by calling
 * it first. They also append their own data after the base part in readExternal and writeExternal.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{

	public abstract class ABizObject : ExternalizableGlue, SerializableGlue
	{

		/// <summary>
		/// Set either by reference through setIdParams or as a new array of copies through
		/// setIdParamsDeep.
		/// </summary>
		private BizObjectIDParam[] idParams;

		private BizObjectAttribute[] attributes;
		
		private int fVersion = 1;

		/// <summary>
		/// Holds the values behind the getters, which cast what is stored, so a value of another
		/// type under a key makes the cast throw.
		/// </summary>
		protected internal HashMapGlue fields = new HashMapGlue();
		
		public ABizObject()
		{
		}

		public virtual LongGlue getId()
		{
		 return (LongGlue) fields.getValue(IBizDefinitionConstants_Fields.kFieldNameId);
		}

		public virtual void setId(LongGlue id)
		{
		 fields.put(IBizDefinitionConstants_Fields.kFieldNameId,id);	
		}	

		public virtual string getDescription()
		{
		 return (string) fields.getValue(IBizDefinitionConstants_Fields.kFieldNameDescription);
		}
		
		public virtual void setDescription(string description)
		{
		 fields.put(IBizDefinitionConstants_Fields.kFieldNameDescription, description);
		}

		public virtual BizObjectIDParam[] getIdParams()
		{
		 return idParams;
		}

		public virtual void setIdParams(BizObjectIDParam[] idParams)
		{
		 // Keeps the caller's array itself, so later changes to that array show here;
		 // setIdParamsDeep copies instead.
		 this.idParams = idParams;
		}

		public virtual BizObjectAttribute[] getAttributes()
		{
		 return attributes;
		}
		public virtual void setAttributes(BizObjectAttribute[] attributes)
		{
		  this.attributes = attributes;
		}
		
		public virtual bool attributeExists(string name)
		{
			return true;
		}

		
		public virtual BizObjectAttribute getAttribute(string name)
		{
			
		  return null;
		}
		
		/// <summary>
		/// The copy is made with BizObjectIDParam.newInstance, so both case-sensitivity flags are
		/// copied too. A null array throws.
		/// </summary>
		public virtual void setIdParamsDeep(BizObjectIDParam[] idParams)
		{
		  BizObjectIDParam[] idParamsLocal = new BizObjectIDParam[idParams.Length];
		  for(int i = 0; i < idParams.Length; ++i)
		  {
		    idParamsLocal[i] = BizObjectIDParam.newInstance(idParams[i]);
		  }
		  this.idParams = idParamsLocal;
		}
		
		/// <summary>
		/// Compares each attribute of the Object, and tells if they have changed.
		/// </summary>
		/// <param name="other"> </param>
		/// <returns> boolean
		///      - true - has changed
		///      - false - has not changed </returns>
		protected internal virtual bool hasChanged(ABizObject other)
		{
			bool paramsChanged = false;
			BizObjectIDParam[] oIdParams = other.getIdParams();
			BizObjectIDParam[] objIdParams = getIdParams();

			// Exactly one side null counts as changed; both null skips the param check and goes on
			// to the description.
			if (oIdParams == null && objIdParams != null || oIdParams != null && objIdParams == null)
			{
				return true;
			}

			if (oIdParams != null && objIdParams != null)
			{
				// Lengths must match before pairing. Each of other's params is then looked up in
				// this object's array by Equals (name, type and both case flags), so order doesn't
				// matter: other [A, B] against this [B, A] pairs A with A and B with B.
				if (oIdParams.Length == objIdParams.Length)
				{
					for (int i = 0; i < oIdParams.Length; ++i)
					{
						bool paramEquals = false;
						for (int j = 0; j < objIdParams.Length; ++j)
						{
							if (areObjectsEqual((object) oIdParams[i], (object) objIdParams[j]))
							{
								try
								{
									paramEquals = true;
									// Equals already holds for this pair, so
									// BizObjectIDParam.hasChanged won't throw here; it compares
									// name type, action, original value and pattern.
									paramsChanged = oIdParams[i].hasChanged(objIdParams[j]);
									if (paramsChanged)
									{
										return true;
									}
								}
								catch (Exception)
								{
									// should not come here.
								}
							}
						}
						// if we did not find corresponding id param in this BT, return true
						if (!paramEquals)
						{
							return true;
						}
					}
				}
				else
				{
					paramsChanged = true;
				}
			}
			if (paramsChanged)
			{
				return true;
			}

			// Attributes and other fields entries are not compared at this level; subclasses
			// compare their own entries after calling this.
			return !areObjectsEqual(other.getDescription(), getDescription());
		}

		/// <summary>
		/// Null equals null; otherwise Equals on the first object decides, so a null on only one
		/// side gives false.
		/// </summary>
		protected internal virtual bool areObjectsEqual(object o1, object o2)
		{

			if (o1 == null && o2 == null || o1 != null && o2 != null && o1.Equals(o2))
			{
				return true;
			}

			return false;
		}

		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			// Reads in the order writeExternal wrote: version, fields map, ID params, attributes.
			// Subclasses read their own data after this returns.
			fVersion = in_Renamed.readInt();	
			fields = (HashMapGlue) in_Renamed.readObject();
			idParams = (BizObjectIDParam[]) in_Renamed.readObject();
			attributes = (BizObjectAttribute[]) in_Renamed.readObject();
		}

		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeInt(fVersion);
			out_Renamed.writeObject(fields);
			out_Renamed.writeObject(idParams);
			out_Renamed.writeObject(attributes);
		}
	}

}
