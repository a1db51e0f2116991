using System;

namespace core.sybeTor.history
{
    /**
    *  Encapsulates a managed history pointer.
    */

    internal class otHistoryPointer : otData.managedData.otManagedData
    {
        /// <summary>
        /// Pointer-type codes stored in the pointer_type column. Value 1 marks the head of a chain
        /// and 2 marks the current event.
        /// </summary>
        internal static Int64 HISTORY_POINTER_TYPE_HEAD_EVENT_IN_CHAIN = 1;
        internal static Int64 HISTORY_POINTER_TYPE_CURRENT_EVENT_IN_CHAIN = 2;

        /// <summary>
        /// The table and column names here are the names of the persisted columns. Renaming them
        /// changes which stored data is read.
        /// </summary>
        internal static String HISTORY_POINTER_TABLE_NAME_WCHAR = "history_pointers";
        internal static Int64 HISTORY_POINTER_TARGET_EVENT_COL_ID = 1;
        internal static String HISTORY_POINTER_TARGET_EVENT_COL_WCHAR = "target_event";
        internal static Int64 HISTORY_POINTER_TYPE_COL_ID = 2;
        internal static String HISTORY_POINTER_TYPE_COL_WCHAR = "pointer_type";
        /// <summary>
        /// This is built lazily by TableModel() and shared by every instance. GetTableName() reads
        /// it directly, so it depends on TableModel() having run first.
        /// </summary>
        internal static otData.managedData.otTableModel mTableModel = null;

        private void convHelper()
        {
        }

        internal virtual Int64 GetTargetEventId()
        {
            return getInt64AtColumnNamed(HISTORY_POINTER_TARGET_EVENT_COL_WCHAR);
        }

        internal virtual void SetTargetEventId(Int64 TargetEventId)
        {
            putInt64AtColumnNamed(HISTORY_POINTER_TARGET_EVENT_COL_WCHAR, TargetEventId);
        }

        internal virtual Int64 GetPointerType()
        {
            return getInt64AtColumnNamed(HISTORY_POINTER_TYPE_COL_WCHAR);
        }

        internal virtual void SetPointerType(Int64 PointerType)
        {
            putInt64AtColumnNamed(HISTORY_POINTER_TYPE_COL_WCHAR, PointerType);
        }

        /// <summary>
        /// The base constructor calls TableName(), which builds mTableModel before any instance
        /// method can use it. If the manager is null, a null context is passed on.
        /// </summary>
        public otHistoryPointer(long iuid, otHistoryManager manager)
            : base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
        {
        }


        override public talleVia.types.otString GetTableName()
        {
            return mTableModel.GetTableName();
        }

        public static talleVia.types.otString TableName()
        {
            return TableModel().GetTableName();
        }

        /// <summary>
        /// Both columns are required INT64 values that default to 0. A pointer whose target was
        /// never set therefore reads 0, and GetCurrentEvent() treats that as having no event.
        /// </summary>
        public static otData.managedData.otTableModel TableModel()
        {
            if (mTableModel == null)
            {
                mTableModel = new otData.managedData.otTableModel(HISTORY_POINTER_TABLE_NAME_WCHAR, false);

                Int64 defaultValue = 0;
                otData.managedData.otTableModelAttribute attr = new otData.managedData.otTableModelAttribute();
                attr.SetName(HISTORY_POINTER_TARGET_EVENT_COL_WCHAR);
                attr.SetType(otData.managedData.otDataModel.MODEL_TYPE_INT64);
                attr.SetOptional(false);
                attr.SetDefaultValue(defaultValue);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;


                attr = new otData.managedData.otTableModelAttribute();
                attr.SetName(HISTORY_POINTER_TYPE_COL_WCHAR);
                attr.SetType(otData.managedData.otDataModel.MODEL_TYPE_INT64);
                attr.SetOptional(false);
                attr.SetDefaultValue(defaultValue);
                attr.SetUnique(false);
                mTableModel.AddAttribute(attr);
                attr = null;
            }

            return mTableModel;
        }

        /** 
        Get the current event in the chain to which this pointer points.
        @return the current event
        */
        public virtual otHistoryEvent GetCurrentEvent()
        {
            otHistoryEvent ev = null;

            Int64 targetEventId = GetTargetEventId();
            // Ids of 0 or less mean there is no target, so null is returned without a lookup.
            if (targetEventId > 0)
            {
                ev = otHistoryManager.Instance().CreateExistingManagedHistoryEventHavingId(targetEventId);
            }
            return ev;
        }

        /** 
        Get the root event in the chain to which this pointer points.
        @return the root event
        */
        public virtual otHistoryEvent GetChainRootEvent()
        {
            // Follows the previous links until there are none left. The cost grows with the
            // distance to the root.
            otHistoryEvent current_event = GetCurrentEvent();
            if (current_event == null)
            {
                return null;
            }

            otHistoryEvent prev = null;
            while ((prev = current_event.GetPrevious()) != null)
            {
                current_event = prev;
            }
            return current_event;
        }

        /** 
        Get the last event in the chain to which this pointer points.
        @return the last event
        */
        public virtual otHistoryEvent GetChainEndEvent()
        {
            // Follows the next links until there are none left. The cost grows with the distance
            // to the end of the chain.
            otHistoryEvent current_event = GetCurrentEvent();
            if (current_event == null)
            {
                return null;
            }
            otHistoryEvent next = null;
            while ((next = current_event.GetNext()) != null)
            {
                current_event = next;
            }
            return current_event;
        }

        /** 
        Remove a product from a chain by the product's Id.
        @param productId the product to remove by its Id
        */
        public virtual void RemoveProductFromChain(Int64 productId)
        {
            // Get the current event.
            otHistoryEvent current_event = this.GetCurrentEvent();
            // With no current event there is no chain to edit. The pointer is left as it is.
            if (current_event == null)
            {
                return;
            }

            // Hold on to the end of the chain.
            otHistoryEvent chain_end = this.GetChainEndEvent();

            // Try to move the current event off the product (such that the current event winds
            // up being just an event that has a different Id).
            if (this.moveCurrentOffProduct(productId) == false)
            {
                // If we couldn't move the current event off the target, then
                // let's just remove this pointer.

                mManagedDataContext.RemoveExistingManagedData(this);
                // moveCurrentOffProduct() only returns false when every event reachable from the
                // current one belongs to the product. In that case the whole pointer is removed
                // instead of being relinked.
                return;
            }


            // Else, we successfully moved the current event off the product.
            //
            // We need to remove each occurance of the product in the chain.
            //
            mManagedDataContext.BeginContextTransaction();

            // Skip over the events at the end of the chain that belong to the product.
            otHistoryEvent prev = chain_end;
            otHistoryEvent trailing_start = null;
            // A trailing run of product events has no later node to relink, so the loop steps past
            // it and the earliest event of that run is detached from the node before it.
            while (prev != null && prev.GetProductId() == productId)
            {
                trailing_start = prev;
                prev = prev.GetPrevious();
            }
            if (trailing_start != null)
            {
                trailing_start.SetParentId(0);
                trailing_start.Save();
            }

            // Example: the chain A, B, X, X, C where X belongs to the product. The walk starts at
            // C. Its previous node is X, so nnext is C. Skipping the X run reaches B, and C's
            // parent is set to B. The next pass starts at B, walks to the root without meeting X,
            // and stops.
            while (prev != null)
            {
                // Now, iterate backwards until we get to the previous node that has
                // the product's Id, or we reach the beginning of the chain.
                otHistoryEvent nnext = prev;
                otHistoryEvent previous = null;
                // nnext ends as the earliest node in the current stretch of non-product events. It
                // is the node whose parent link gets rewritten.
                while ((previous = nnext.GetPrevious()) != null && previous.GetProductId() != productId)
                {
                    nnext = previous;
                }

                // If we ran off the beginning of the chain, there is nothing left to remove.
                if (previous == null)
                {
                    break;
                }

                // Now, we know that 'previous' belongs to the product.
                // Skip its run to find the node before it, and connect 'nnext' to that node.
                //
                otHistoryEvent prev_prev;
                otHistoryEvent p = previous;
                // This skips every consecutive product event, so one relink removes the whole run
                // from the chain.
                while ((prev_prev = p.GetPrevious()) != null && prev_prev.GetProductId() == productId)
                {
                    p = prev_prev;
                }

                if (prev_prev == null)
                {
                    // There was nothing before us, so 'nnext' becomes the beginning of the chain.
                    nnext.SetParentId(0);
                    nnext.Save();
                }
                else
                {
                    nnext.SetParentId(prev_prev.GetObjectId());
                    nnext.Save();

                }

                // The search continues from the node before the removed run. This node is never a
                // product event.
                prev = prev_prev;
            }

            mManagedDataContext.EndContextTransaction();
        }


        // ====================================================================
        // Private helpers
        // ====================================================================
        /** 
            Try to move the current history target off the given product.
            This method scans backwards, and then forwards, for the nearest event
            having a different product Id, and updates the target event to the found event.

            @param prodId the product that we are trying to move the current event off of
            @return true if the current event is not on the given product Id afterwards, false otherwise
        */
        private bool moveCurrentOffProduct(Int64 productId)
        {
            bool bRetVal = false;
            mManagedDataContext.BeginContextTransaction();

            // The caller has already checked that the current event is not null, so it is used
            // here without a check.
            otHistoryEvent current_event = this.GetCurrentEvent();


            // Try to move the current event off the product.
            if (current_event.GetProductId() == productId)
            {
                // Scan backward looking for an event with a different Id.
                otHistoryEvent new_current_event = null;
                otHistoryEvent e = null;
                otHistoryEvent prev = current_event;
                // The backward scan runs first, so an earlier non-product event is preferred over
                // a later one.
                while ((prev = prev.GetPrevious()) != null && prev.GetProductId() == productId) { }

                if (prev != null)
                {
                    new_current_event = prev;
                }
                else
                {
                    e = current_event;
                    // Scan forward looking for an event with a different Id.
                    while ((e = e.GetNext()) != null && e.GetProductId() == productId)
                    {
                    }
                    if (e != null)
                    {
                        new_current_event = e;
                    }
                }

                // If no non-product event exists in either direction, the target is left unchanged
                // and false is returned.
                if (new_current_event != null)
                {
                    this.SetTargetEventId(new_current_event.GetObjectId());
                    this.Save();

                    // We successfully moved the current History target off 
                    // the product being removed.
                    bRetVal = true;
                }
            }
            else
            {
                // The current event is already off the product.
                bRetVal = true;
            }

            // The transaction is closed on both the success and failure paths.
            mManagedDataContext.EndContextTransaction();

            return bRetVal;
        }

    }
}
