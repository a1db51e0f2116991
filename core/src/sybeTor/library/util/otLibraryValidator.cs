using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.logging;
using core.talleVia.application;
using core.talleVia.network;

namespace core.sybeTor.library.util
{
    // PURPOSE:
    //  -> This class will validate all documents in
    //     the library.  Since we allow cloning documents,
    //     there are in theory a symbolically unlimited
    //     number of documents that could become invalidated,
    //     so should likely run through the background
    //     operations queue.
    //  -> Once invalidated, a document is deleted
    //     irrevocably.
    //
    // PERF:
    //  -> This could take a while, but it should be
    //     manageable.
    //
    // PERF-OPTIMIZE:
    //  -> Optimize by doing multiple requests per doc,
    //     allow threading (but then keep track of
    //     multiple task <-> doc pairings.. so a bit
    //     confusing, wait for contrib to see
    //     his proposal for this use-case)

	internal class otLibraryValidator : otObject, ITaskFinishedHandler
	{
		//-- There is only one validator in the game.                  --//

		private static otLibraryValidator mInstance						= new otLibraryValidator();


		//-- Notification strings are simply defined in the validator. --//

		private static string LibaryValidationFinishedNotification 						= "LibaryValidationFinishedNotification";
		private static string LibaryValidationValidatingProductNotification 			= "LibaryValidationValidatingProductNotification";
		private static string LibaryValidationValidationFailedForProductNotification 	= "LibaryValidationValidationFailedForProductNotification";


		private void convHelper()
		{
			// Nothing to do here
		}
		
		public otLibraryValidator()
		{
			// An index of -1 together with a null list means no validation is running;
			// ValidateLibrary uses the null list as its guard.
			this.mIndexOfCurrentProductBeingValidated = -1;
            this.mProductIdsToValidate = null;
		}


		public static otLibraryValidator Instance()
		{
			return otLibraryValidator.mInstance;
		}


		// PURPOSE:
		//  -> Start the validation of the library by setting
		//     up the collection of products to be validated and
		//     starting off the validation by calling the support function.
		//
		// METHOD:
		//  1) Make sure its not already validating.
		//  2) Get a list of all products in the library and save this off
		//  3) Call the function to validate the first product.    
		//
		public virtual void ValidateLibrary()
		{
			// Make sure we are not already validating
			if (this.mProductIdsToValidate == null)
			{
				// Returns without doing anything when the library has no documents, so no finished
				// notification is posted in that case.
				var allDocuments = otLibrary.Instance().GetAllDocuments(false);
				if (allDocuments != null && allDocuments.Length() > 0)
				{
					this.mProductIdsToValidate = new otMutableArray<otInt64>();
					this.mIndexOfCurrentProductBeingValidated = -1;
					this.mTotalProductsRemoved = 0;

					for (int i = 0, count = allDocuments.Length(); i < count; i++)
					{
						var doc = allDocuments.GetAt(i);
						if (doc != null)
						{
							var prodId = new otInt64(doc.GetProductId());
							this.mProductIdsToValidate.Append(prodId);
							prodId = null;
						}
					}
					// If every document was null, the list stays non-null but empty and no step
					// starts, so the null guard then blocks later calls to ValidateLibrary.
					if (this.mProductIdsToValidate.Length() > 0)
					{
						this.validateNextProduct();
					}
				}
			}
			else
			{
				otLogger.Instance().LogDebug("Library validation already in progress. Request Ignored.");
			}
		}


		// PURPOSE:
		//  -> Validate just the next product.
		//
		// METHOD:
		//  1) Increment the index of the product being validated.
		//  2) If there is a valid product to be validated (and we have more products to be validated)
		//     perform the validation.
		//  3) If there are no more products to validate ...
		//     3a) Clear the current array of products scheduled to be validated.
		//     3b) Set the current index to -1 since we are no longer validating.
		//     3c) Send a notification that lets anybody detecting that know we are done here.
		//
		protected virtual void validateNextProduct()
		{
			// The index is raised before the bounds check; after the last product it goes past the
			// end and the else branch resets the state.
			this.mIndexOfCurrentProductBeingValidated++;
			if (this.mProductIdsToValidate != null && this.mIndexOfCurrentProductBeingValidated < this.mProductIdsToValidate.Length())
			{
				var prodId = this.mProductIdsToValidate.GetAt(this.mIndexOfCurrentProductBeingValidated);
				// A null entry posts nothing and starts no task, and nothing else advances the
				// index, so validation stalls at that entry.
				if (prodId != null)
				{
					otNotificationCenter.Instance().PostNotification(this, LibaryValidationValidatingProductNotification, this.getProductMessageString(prodId.GetValue()));
					// One fetch task runs at a time. This object is the finish handler, so the
					// next product starts only from HandleTaskFinished, which makes the run
					// sequential.
					otTaskRunner.StartNew(new otFetchDocumentDefinitionTask(prodId.GetValue(), false, DocumentDefinition.STORE_PRODUCT_ID_TYPE, false), true, false, this);
				}
			}
			else
			{
				this.mProductIdsToValidate = null;
				this.mIndexOfCurrentProductBeingValidated = -1;
				otNotificationCenter.Instance().PostNotification(this, LibaryValidationFinishedNotification);
			}
		}


		// SUPPORT:
		//  -> Quick way to create a message string.
		//
		// METHOD:
		//  1) Get the document from the product ID.
		//  2) Set the title string to NULL (by default).
		//  3) If we have a document and we have a title...
		//     3a) set the title string to the title of the doc.
		//  4) Return a formatted string saying a product with the product ID and title was processed.
		//
		protected virtual otString getProductMessageString(long productId)
		{
			var doc = otLibrary.Instance().GetDocumentFromProductId(productId);
			var theTitleString = "NULL";
			if (doc != null && doc.GetTitle() != null && doc.GetTitle().Length() > 0)
			{
				theTitleString = doc.GetTitle().ToPlatformString();
			}
			// Formats the id right-aligned in six characters, then the quoted title or NULL. For
			// example, 42 and "Genesis" give "    42 'Genesis'".
			return otString.StringWithFormat("%1$6lld '%2$@'", productId, theTitleString);
		}


		// SUPPORT:
		//  -> The task runner calls this to let us know the operation we performed was completed.
		//
		// METHOD:
		//  1) Get the productId and document from the task
		//  2) If we have a valid token to the document AND doc validation failed,
		//     2a) Send a notification that we are giving up on this document to anybody listening
		//     2b) Remove the document from the library.
		//     2c) Keep track of the removals.
		//  3) Validate the next product in line.
		//
		public virtual void HandleTaskFinished(ITask task, int result)
		{
		    if (task is otFetchDocumentDefinitionTask doc) {
		        var productId = doc.GetDownloadID();
		        var theDoc = otLibrary.Instance().GetDocumentFromProductId(productId);
		        // A document is removed only when it is still in the library and its fetch failed;
		        // other task results leave it in place.
		        if (theDoc != null && doc.DidFetchFail()) {
		            otNotificationCenter.Instance().PostNotification(this, LibaryValidationValidationFailedForProductNotification, this.getProductMessageString(productId));
		            // Removal is permanent; the counter keeps the total removed in this run.
		            otLibrary.Instance().RemoveDocumentFromLibrary(theDoc);
		            this.mTotalProductsRemoved++;
		        }
		    }

		    // Runs for every finished task, including other task types, so each callback moves the
		    // queue forward by one product.
		    this.validateNextProduct();
		}

		//-- Getters and Setters                                        --//

		public virtual int GetTotalProductsRemoved()
		{
			return this.mTotalProductsRemoved;
		}

		//-- Internal Properties                                        --//
		protected otMutableArray<otInt64> mProductIdsToValidate;

		protected long mIndexOfCurrentProductBeingValidated;

		protected int mTotalProductsRemoved;
	}

}
