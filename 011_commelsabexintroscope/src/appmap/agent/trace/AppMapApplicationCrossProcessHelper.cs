/*
 * Carries application (AppDef) owner names across processes in SharedCrossProcessData. Names
 * received from a caller are read under kAppNameKey. The setters stage this process's own names
 * under kAppNameLocalKey, as either one string or an ArrayListGlue of strings, and clear the
 * outgoing kAppNameKey. A callback registered by the singleton's constructor later runs
 * mergeApplicationNameList, which joins the received and staged names into the outgoing
 * kAppNameKey and drops the staging key. Each public method does nothing, or returns null, when
 * the cache is null.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.appmap;

namespace com.melsabex.introscope.appmap.agent.trace {
	/** this class provides cross process AppDef information and stores it in the SharedCrossProcessData class. */
	public class AppMapApplicationCrossProcessHelper : AppMapCrossProcessHelper {
		
		// incoming
		protected internal const System.String kAppNameKey = "AppMapAppNames";
		// outgoing
		protected internal const System.String kAppNameLocalKey = "AppMapLocalAppNames";

		private static readonly AppMapApplicationCrossProcessHelper kInstance = new AppMapApplicationCrossProcessHelper();

		private AppMapApplicationCrossProcessHelper() : base() {
			// Because kInstance is a static field, this constructor runs once per type. It
			// registers a callback whose prepareOptionalParameters calls mergeApplicationNameList;
			// without it, staged local names would never reach the outgoing kAppNameKey.
			SharedCrossProcessData.ICrossProcessDataCallBack callback = new AnonymousClassICrossProcessDataCallBack(this);
			SharedCrossProcessData.addCrossProcessDataCallback(callback);
		}

		public static AppMapApplicationCrossProcessHelper getInstance() {
			return kInstance;
		}

		/* (non-Javadoc)
		 * @see com.melsabex.introscope.appmap.agent.trace.AppMapCrossProcessHelper#getCallingProcessOwners(com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData)
		 */
		public override ListGlue getCallingProcessOwners(SharedCrossProcessData cache) {
			if (cache != null) {
				// A single incoming name is checked first and wins. Only when it is absent is a
				// list read, whose entries are cast to string and mapped in order to AppDef
				// instances. For example, the list [A, B] yields two AppDefs.
				System.String appDef = cache.getStringParamIn(kAppNameKey);
				if (appDef != null) {
					ListGlue owners = new ArrayListGlue(1);
					AppDef def = AppDef.getInstance(appDef);
					owners.add(def);
					return owners;
				}
				ListGlue owners2 = cache.getListParamIn(kAppNameKey);
				if (owners2 != null) {
					IteratorGlue iterator = owners2.iterator();
					ListGlue result = new ArrayListGlue(owners2.size());
					while (iterator.hasNext()) {
						result.add(AppDef.getInstance((System.String) iterator.next()));
					}
					return result;
				}
			}
			return null;
		}
		
		/* (non-Javadoc)
		 * @see com.melsabex.introscope.appmap.agent.trace.AppMapCrossProcessHelper#setCalledProcessOwner(com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData, com.melsabex.introscope.spec.server.appmap.IAppMapOwner)
		 */
		public override void setCalledProcessOwner(SharedCrossProcessData cache, IAppMapOwner owner) {
			if (cache != null) {
				// A null, nameless or null-instance owner clears the staged name instead of
				// staging an empty one.
				if (owner != null && owner.getName() != null && ! owner.isNullInstance()) {
					cache.addParamOut(kAppNameLocalKey, owner.getName());
				} else {
					cache.removeParamOut(kAppNameLocalKey);
				}
				// Clearing the outgoing merged key lets mergeApplicationNameList rebuild it,
				// because that method returns early when the key is already present.
				cache.removeParamOut(kAppNameKey);
			}			
		}
				
		/* (non-Javadoc)
		 * @see com.melsabex.introscope.appmap.agent.trace.AppMapCrossProcessHelper#setCalledProcessOwners(com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData, java.util.List)
		 */
		public override void setCalledProcessOwners(SharedCrossProcessData cache, ListGlue owners) {
			if (cache != null) {
				if (owners != null && !owners.isEmpty()) {
					// use singleton optimization
					if (owners.size() == 1) {
						// One owner is staged as a plain string, not a one-element list. An
						// IAppMapOwner is reduced to its name; any other value is staged through
						// ToString.
						System.Object val = owners.getValue(0);
						if (val is IAppMapOwner) {
							val = ((IAppMapOwner) val).getName();
						}
						cache.addParamOut(kAppNameLocalKey, val.ToString());
					} else {
						// Several owners are staged as a list, in which entries that are not
						// IAppMapOwner are kept unchanged.
						ArrayListGlue vals = new ArrayListGlue(owners.size());
						IteratorGlue iterator = owners.iterator();
						while (iterator.hasNext()) {
							System.Object val = iterator.next();
							if (val is IAppMapOwner) {
								val = ((IAppMapOwner) val).getName();
							}
							vals.add(val);
						}
						cache.addParamOut(kAppNameLocalKey, vals);
					}
				} else {
					cache.removeParamOut(kAppNameLocalKey);
				}
				cache.removeParamOut(kAppNameKey);
			}
		}
		
		/// <summary>
		/// Adds one name while keeping the string-or-list shape. With nothing staged, the name is
		/// stored as a string. A staged string A plus B becomes the list [A, B]. A staged list has
		/// the name appended and is stored again.
		/// </summary>
		public virtual void setCalledProcessOwnersStringOnly(SharedCrossProcessData cache, System.String addedOwner) {
			if (cache != null) {
				System.Object localVal = cache.getObjectParamOut(kAppNameLocalKey);
				System.String localStringVal = localVal == null? null : localVal is System.String? localVal.ToString() : null;
				ArrayListGlue localListVal = localVal == null? null : localVal is ArrayListGlue? (ArrayListGlue) localVal : null;
				
				if (localListVal != null) {
					localListVal.add(addedOwner);
					cache.addParamOut(kAppNameLocalKey, localListVal);							
				} else {
					if (localStringVal != null) {
						localListVal = new ArrayListGlue();
						localListVal.add(localStringVal);
						localListVal.add(addedOwner);									
						cache.addParamOut(kAppNameLocalKey, localListVal);
					} else {
						cache.addParamOut(kAppNameLocalKey, addedOwner);
					}
				}
				cache.removeParamOut(kAppNameKey);
			}			
		}
		
		/// <summary>
		/// Stages a name only when nothing is staged yet, so an earlier name is kept;
		/// callback.getOwnerName is called only in that case.
		/// </summary>
		public virtual void setCalledProcessOwnersStringOnlyIfEmpty(SharedCrossProcessData cache, ICallbackOnLazyPushOwnerName callback) {
			if (cache != null) {
				System.Object localVal = cache.getObjectParamOut(kAppNameLocalKey);
				if (localVal != null) {
					// local app/bt already set
					return;
				}
				setCalledProcessOwnersStringOnly(cache, callback.getOwnerName());
			}			
		}
		
		/// <summary>
		/// Removes one name and shrinks the shape back. A list left with one entry is stored as
		/// that string, and an emptied list removes the key. A staged string is removed only if it
		/// equals removedOwner. For example, [A, B] minus B leaves the string A.
		/// </summary>
		public virtual void removeCalledProcessOwnersStringOnly(SharedCrossProcessData cache, System.String removedOwner) {
			if (cache != null) {
				System.Object localVal = cache.getObjectParamOut(kAppNameLocalKey);
				System.String localStringVal = localVal == null? null : localVal is System.String? localVal.ToString() : null;
				ArrayListGlue localListVal = localVal == null? null : localVal is ArrayListGlue? (ArrayListGlue) localVal : null;
				
				if (localListVal != null) {
					localListVal.remove(removedOwner);
					if (localListVal.size() == 0) {
						cache.removeParamOut(kAppNameLocalKey);
					} else if (localListVal.size() == 1) {
						cache.addParamOut(kAppNameLocalKey, (System.String) localListVal.getValue(0));
					} else {
						cache.addParamOut(kAppNameLocalKey, localListVal);
					}
				} else {
					if (localStringVal != null && localStringVal.Equals(removedOwner)) {
						cache.removeParamOut(kAppNameLocalKey);
					} 
				}
				cache.removeParamOut(kAppNameKey);
			}			
		}

		// method to merge appname into list of appnames on server side
		private void mergeApplicationNameList(SharedCrossProcessData data) {
			// receivers
			System.String localStringVal = data.getStringParamIn(kAppNameKey);
			// Each key is read in both its string and its list form; below, the string form is
			// preferred whenever it is present.
			ListGlue localListVal = data.getListParamIn(kAppNameKey);
			
			// senders
			System.String outLocalStringVal = data.getStringParamOut(kAppNameLocalKey);
			ListGlue outLocalListVal = data.getListParamOut(kAppNameLocalKey);
			// distribution
			System.String outStringVal = data.getStringParamOut(kAppNameKey);
			ListGlue outListVal = data.getListParamOut(kAppNameKey);
			
			// An outgoing merged value that already exists is left alone, and so is the staging
			// key.
			if (outStringVal != null || outListVal != null) {
				// already prepared
				return;
			}
			
			// size counts names from both sources, taking the string form over the list form for
			// each. Incoming A with staged [B, C] gives size 3 and the outgoing list [A, B, C].
			// Incoming A alone gives size 1 and the outgoing string A.
			int size = 0;
			
			if (localStringVal != null) {
				size++;
				outStringVal = localStringVal; // use local one instead of incoming one
			} else if (localListVal != null) {
				size += localListVal.size();
			}
			
			if (outLocalStringVal != null) {
				size++;
				outStringVal = outLocalStringVal; // use local one instead of incoming one
			} else if (outLocalListVal != null) {
				size += outLocalListVal.size();
			}
			
			// With exactly one name, the outgoing value is a plain string taken from whichever
			// source supplied it, and a one-entry list is unwrapped.
			if (size != 0) { // do something
				if (size == 1) {
					if (outStringVal != null) {
						data.addParamOut(kAppNameKey, outStringVal);
					} else if (localListVal != null && localListVal.size() == 1) {
						data.addParamOut(kAppNameKey, (System.String) localListVal.getValue(0));
					} else if (outLocalListVal != null && outLocalListVal.size() == 1) {
						data.addParamOut(kAppNameKey, (System.String) outLocalListVal.getValue(0));
					}
				} else {
					// With two or more names, incoming names come first, then staged ones, and
					// duplicates are kept.
					outListVal = new ArrayListGlue(size);
					if (localStringVal != null) {
						outListVal.add(localStringVal);
					} else if (localListVal != null) {
						outListVal.addAll(localListVal);
					}
					if (outLocalStringVal != null) {
						outListVal.add(outLocalStringVal);
					} else if (outLocalListVal != null) {
						outListVal.addAll(outLocalListVal);
					}
					data.addParamOut(kAppNameKey, (ArrayListGlue) outListVal);
				}
			}
			// The staging key is dropped after every merge that gets this far, even when both
			// sources were empty and nothing was written.
			data.removeParamOut(kAppNameLocalKey);
		}

		/** subclass instance which gets called back whenever agent receives/sends out cross process data, 
		 * this instance allows collection/update of cross process parameters immediately before sending out data.
		 * adds formatted appnames to app name list cross process parameters and removed temporary list.
		 */
		private class AnonymousClassICrossProcessDataCallBack : SharedCrossProcessData.ICrossProcessDataCallBack {
			/// <summary>
			/// Keeps a reference to the helper so the callback can reach its private merge method.
			/// </summary>
			public AnonymousClassICrossProcessDataCallBack(AppMapApplicationCrossProcessHelper enclosingInstance) {
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AppMapApplicationCrossProcessHelper enclosingInstance) {
				this.enclosingInstance = enclosingInstance;
			}
			private AppMapApplicationCrossProcessHelper enclosingInstance;
			public AppMapApplicationCrossProcessHelper Enclosing_Instance {
				get {
					return enclosingInstance;
				}
				
			}
			public virtual void  prepareOptionalParameters(SharedCrossProcessData data) {
				Enclosing_Instance.mergeApplicationNameList(data);
			}
		}
	}
}
