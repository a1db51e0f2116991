/*
 * Repairs orphaned annotation data by attaching it to the root category. It first fetches
 * annotations whose category mapping column points at no existing category row and adds each to
 * the root category, then fetches categories whose parent_category_id points at no existing
 * category and re-parents each to the root and saves it. The repair runs only if the annotation
 * manager, its data context, a sync client that reports being in sync with the server, and the
 * root category are all present; otherwise doTask returns having done nothing.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.logging;
using core.otData.syncservice;
using core.otData.sql;
using core.otData.managedData;


namespace core.sybeTor.annotations
{
	internal class otFixAnnotationOrphanDataTask : otObject, ITask
	{
		private void convHelper()
		{
		}

		public otFixAnnotationOrphanDataTask()
		{
			
		}

		/* @Override */
		public virtual void doTask(otCancelationToken token)
		{
				otLogger.Instance().LogDebug(otStringExtensions.PrintF("Fixing orphaned data for annotations"));
				core.sybeTor.annotations.otAnnotationManager AnnotationManager = otAnnotationManager.Instance();
				if (AnnotationManager != null)
				{
					otManagedDataContext context = AnnotationManager.GetManagedDataContext();
					if (context != null)
					{
						otGenericSyncClient SyncClient = AnnotationManager.GetSyncClient();
						// The whole repair is skipped while the sync client is missing or not in
						// sync with the server.
						if (SyncClient != null && SyncClient.InSyncWithServer())
						{
							core.sybeTor.annotations.otAnnotationCategory RootCategory = AnnotationManager.GetRootCategory();
							if (RootCategory != null)
							{
								// Builds the predicate "<category column> NOT IN (SELECT rowid
								// FROM <category table>)": an annotation whose category id is 42
								// matches only when no category row has rowid 42.
								otMutableString Criteria = otMutableString.CreateMutableString(otAnnotation.GetCategoryMappingColumnName());
								Criteria.Append(" NOT IN (SELECT rowid FROM ");
								Criteria.Append((string)core.sybeTor.annotations.otAnnotationCategory.TableName());
								Criteria.Append(")");

								otFetchPredicate Predicate = new otFetchPredicate(Criteria, (otSQLArgs)null);

								otFetchRequest FetchRequest = new otFetchRequest();
								FetchRequest.SetTableName(core.sybeTor.annotations.otAnnotation.TableName());
								FetchRequest.SetPredicate(Predicate);

								// The fetch returns matching row ids; a null array or a null entry
								// is skipped rather than treated as an error.
								otArray<otInt64> Annotations = context.PerformFetchRequest(FetchRequest);
								if (Annotations != null)
								{
									for (int i = 0, len = Annotations.Length(); i < len; i++)
									{
										otInt64 Id = Annotations.GetAt(i);
										if (Id != null)
										{
											core.sybeTor.annotations.otAnnotation Annotation = AnnotationManager.CreateExistingManagedAnnotationHavingId(Id.GetValue());
											if (Annotation != null)
											{
												RootCategory.AddManagedAnnotation(Annotation);
											}
											Annotation = null;
										}
									}
								}

								Predicate = null;
								FetchRequest = null;

								// Second pass: the same NOT IN test applied to the category
								// table's own parent column.
								otMutableString Criteria1 = otMutableString.CreateMutableString("parent_category_id");
								Criteria1.Append(" NOT IN (SELECT rowid FROM ");
								Criteria1.Append((string)core.sybeTor.annotations.otAnnotationCategory.TableName());
								Criteria1.Append(")");

								Predicate = new otFetchPredicate(Criteria1, (otSQLArgs)null);

								FetchRequest = new otFetchRequest();
								FetchRequest.SetTableName(core.sybeTor.annotations.otAnnotationCategory.TableName());
								FetchRequest.SetPredicate(Predicate);

								Annotations = context.PerformFetchRequest(FetchRequest);
								if (Annotations != null)
								{
									for (int i = 0, len = Annotations.Length(); i < len; i++)
									{
										otInt64 Id = Annotations.GetAt(i);
										if (Id != null)
										{
											core.sybeTor.annotations.otAnnotationCategory Category = AnnotationManager.CreateExistingManagedCategoryHavingId(Id.GetValue());
											// The root is excluded so it is never made its own
											// parent when its own parent id also matches no
											// category row.
											if (Category != null && Category.GetObjectId() != RootCategory.GetObjectId())
											{
												Category.SetParentCategoryId(RootCategory.GetObjectId());
												// Each re-parented category is saved on its own, one
												// row at a time.
												Category.Save();
											}
											Category = null;
										}
									}
								}

								Predicate = null;
								FetchRequest = null;
							}
						}
					}
				}
		}

		/* @Override */
		public virtual string TaskName()
		{
			return "com.ralvolia.biblestudy.annotations.fixOrphanedData";
		}
	}

}
