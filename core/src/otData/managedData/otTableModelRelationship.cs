using System;
using core.talleVia.types;
using core.talleVia.exception;

namespace core.otData.managedData
{
    using otException = core.talleVia.exception.otException;
using otObject = core.talleVia.prideDexs.otObject;
using otString = core.talleVia.types.otString;

    /// <summary>
    /// <para>Container class for containing model meta-data about a Relationship.</para>
    /// </summary>
    internal class otTableModelRelationship : otTableModelAspect
    {
        private void convHelper() { }

        /// <summary>
        /// Delete rule codes stored in mDeleteRule; DO_NOTHING is the default set by the
        /// constructor.
        /// </summary>
        internal static int OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING = 0;
        internal static int OT_TABLE_RELATIONSHIP_DELETE_RULE_NILLIFY = 1;
        internal static int OT_TABLE_RELATIONSHIP_DELETE_RULE_CASCADE = 2;
        internal static int OT_TABLE_RELATIONSHIP_DELETE_RULE_DENY = 3;
        
        /// <summary>
        /// Initializes an otTableModelRelationship.
        /// </summary>
        /// <param name="parentTable">A reference to the otTableModel that contains this relationship.</param>
        public otTableModelRelationship(otTableModel parentTable) {
            mInverse = null;
            mDestination = null;
            mToManyAndInverseMappingTable = null;
            mToManyAndInverseMappingLeftTableIdColName = null;
            mToManyAndInverseMappingRightTableIdColName = null;
            mToManyAndInverseMappingTableIdColName = null;

            // Default values.
            mParentTable = parentTable;
            // Relationships start as to-one, with no inverse, destination or join table until they
            // are set.
            mDeleteRule = OT_TABLE_RELATIONSHIP_DELETE_RULE_DO_NOTHING;
            mColumnNameOverride = null;
            mDestinationSortable = false;
            mRelationshipIsOnTheLeft = false;
        }

        /// <summary>
        /// <para>Sets the delete rule to use when doing a to-one relationship.</para>
        /// </summary>
        /// <param name='deleteRule'>The delete rule to use when doing a to-one relationship.</param>
        virtual public void SetDeleteRule(int deleteRule)
        {
            mDeleteRule = deleteRule;
        }
        
        /// <summary>
        /// <para>Gets the to-one delete rule.</para>
        /// </summary>
        /// <returns>The to-one delete rule.</returns>
        virtual public int GetDeleteRule()
        {
            return mDeleteRule;
        }
        
        /// <summary>
        /// Sets if this relationship is a to-many one.
        /// </summary>
        /// <param name="toMany">If set to <c>true</c> then this relationship is a to-many one.</param>
        virtual public void SetToMany(bool toMany)
        {
            mToMany = toMany;
        }
        
        /// <summary>
        /// <para>Sets the relationship that is the inverse of this relationship.</para>
        /// </summary>
        /// <param name='inverseRelationship'>The relationship that is the inverse of this relationship.</param>
        virtual public void SetInverseRelationship(otTableModelRelationship inverseRelationship)
        {
            mInverse = inverseRelationship;
        }
        
        /// <summary>
        /// <para>Sets the table model for the destination of this relationship.</para>
        /// </summary>
        /// <param name='destinationTable'>The table model for the destination of this relationship.</param>
        virtual public void SetDestinationTable(otTableModel destinationTable)
        {
            mDestination = destinationTable;
        }

        /// <summary>
        /// If true, then this relationship is a to-many one.
        /// </summary>
        virtual public bool IsToMany()
        {
            return mToMany;
        }
        
        /// <summary>
        /// <para>Returns the otTableModelRelationship that is the inverse of this one.</para>
        /// <para>If there is no inverse null is returned.</para>
        /// </summary>
        /// <returns>An otTableModelRelationship representing this relationship's inverse, or null if none has been set.</returns>
        virtual public otTableModelRelationship GetInverseRelationship()
        {
            return mInverse;
        }
        
        /// <summary>
        /// Flags that this relationship is orderable.
        /// </summary>
        virtual public void SetDestinationSortable()
        {
            mDestinationSortable = true;
        }
        
        /// <summary>
        /// True if this relationship has been flagged orderable.
        /// </summary>
        virtual public bool DestinationSortable()
        {
            return mDestinationSortable;
        }
        
        /// <summary>
        /// <para>Returns a reference to the otTableModel acting as the destination of this relationship.</para>
        /// </summary>
        /// <returns>A reference to the otTableModel acting as the destination of this relationship.</returns>
        virtual public otTableModel GetDestinationTable()
        {
            return mDestination;
        }

        /// <summary>
        /// Builds, once, the join table name and its id column names for a to-many relationship and
        /// copies them onto the inverse, so both sides share the same strings. It returns null
        /// until this side is to-many and both destination tables are set. Once the name is cached
        /// it is never rebuilt, even if the destination or inverse changes later.
        /// </summary>
        virtual public otString GetToManyInverseMappingTableName()
        {
            if (mToMany && mDestination != null && mInverse != null &&
                mInverse.GetDestinationTable() != null && mToManyAndInverseMappingTable == null)
            {
                mToManyAndInverseMappingTable = null;
                mRelationshipIsOnTheLeft = false;
                
                otString leftTableName = null;              // Used for alphabetising the table.
                otString rightTableName = null;             //  "    "     "          "    "   ".
                // Both table names are singularised before comparing, so the join table name does
                // not depend on which side computes it first.
                otString ourTempName = otString.StringWithSingularFormOfWord(mInverse.GetDestinationTable().GetTableName()); // The inverse's destination is our source.
                otString theirTempName = otString.StringWithSingularFormOfWord(mDestination.GetTableName()); // The destination of our relationship.
                // The singular name that sorts first goes on the left. For example, with
                // "developer" and "project", "developer" is the left table and this side is on the
                // left when its source is the developers table.
                if (ourTempName.Compare(theirTempName) < 0)
                {
                    leftTableName = ourTempName;
                    rightTableName = theirTempName;
                    // Only this branch sets the flag; when the names compare equal this side
                    // counts as the right one.
                    mRelationshipIsOnTheLeft = true;
                }
                else
                {
                    rightTableName = ourTempName;
                    leftTableName = theirTempName;
                }

                // The two singular names are joined with an underscore and then pluralised, so
                // "developer" and "project" become the plural of "developer_project".
                mToManyAndInverseMappingTable = otString.StringWithFormat("%1$@_%2$@", leftTableName.ToPlatformString(), rightTableName.ToPlatformString());
                otString temp = otString.StringWithPluralFormOfWord(mToManyAndInverseMappingTable);
                mToManyAndInverseMappingTable = null;
                mToManyAndInverseMappingTable = temp;

                mToManyAndInverseMappingLeftTableIdColName = null;
                // The id columns take the singular name plus "_id", for example "developer_id" and
                // "project_id".
                mToManyAndInverseMappingLeftTableIdColName = otString.CreateStringWithFormat("%1$@_id", leftTableName.ToPlatformString());

                mToManyAndInverseMappingRightTableIdColName = null;
                mToManyAndInverseMappingRightTableIdColName = otString.CreateStringWithFormat("%1$@_id", rightTableName.ToPlatformString());

                // Go ahead and set the inverse object.
                mInverse.mToManyAndInverseMappingTable = null;
                mInverse.mToManyAndInverseMappingTable = mToManyAndInverseMappingTable;
                mInverse.mToManyAndInverseMappingLeftTableIdColName = null;
                mInverse.mToManyAndInverseMappingLeftTableIdColName = mToManyAndInverseMappingLeftTableIdColName;
                mInverse.mToManyAndInverseMappingRightTableIdColName = null;
                mInverse.mToManyAndInverseMappingRightTableIdColName = mToManyAndInverseMappingRightTableIdColName;
                
                // Each side stores as its own column the id column of its source table; the
                // inverse receives the other one.
                mInverse.mRelationshipIsOnTheLeft = !mRelationshipIsOnTheLeft;
                if (mRelationshipIsOnTheLeft)
                {
                    mToManyAndInverseMappingTableIdColName = null;
                    mToManyAndInverseMappingTableIdColName = mToManyAndInverseMappingLeftTableIdColName;
                    
                    mInverse.mToManyAndInverseMappingTableIdColName = null;
                    mInverse.mToManyAndInverseMappingTableIdColName = mToManyAndInverseMappingRightTableIdColName;
                }
                else
                {
                    mToManyAndInverseMappingTableIdColName = null;
                    mToManyAndInverseMappingTableIdColName = mToManyAndInverseMappingRightTableIdColName;
                    
                    mInverse.mToManyAndInverseMappingTableIdColName = null;
                    mInverse.mToManyAndInverseMappingTableIdColName = mToManyAndInverseMappingLeftTableIdColName;
                }
            }

            return mToManyAndInverseMappingTable;
        }

        /// <summary>
        /// Fills in the mapping on first use; returns null when the relationship does not meet the
        /// conditions in GetToManyInverseMappingTableName.
        /// </summary>
        virtual public otString GetToManyInverseMappingLeftTableIdColName()
        {
            if (mToManyAndInverseMappingTable == null)
            {
                GetToManyInverseMappingTableName();
            }

            return mToManyAndInverseMappingLeftTableIdColName;
        }

        virtual public otString GetToManyInverseMappingRightTableIdColName()
        {
            if (mToManyAndInverseMappingTable == null)
            {
                GetToManyInverseMappingTableName();
            }

            return mToManyAndInverseMappingRightTableIdColName;
        }

        /// <summary>
        /// A column name override takes precedence over the generated join table column, even when
        /// no join table exists.
        /// </summary>
        virtual public otString GetToManyAndInverseMappingTableIdColName()
        {
            if (mColumnNameOverride != null)
            {
                return mColumnNameOverride;
            }
            
            if (mToManyAndInverseMappingTable == null)
            {
                GetToManyInverseMappingTableName();
            }
            
            return mToManyAndInverseMappingTableIdColName;
        }

        /// <summary>
        /// <para>Returns the otTableModel that contains this relationship.</para>
        /// </summary>
        /// <returns>Returns the otTableModel that contains this relationship.</returns>
        virtual public otTableModel GetParentTableModel()
        {
            return mParentTable;
        }
        
        /// <summary>
        /// <para>Returns true if this relationship is a many-to-many one (e.g. Project myProject.developers[]
        /// <-> Developer myDeveloper.projects[]).</para>
        /// <para>Note: this will return false if allowing nil inverse relationships. Say:
        /// Developer myDeveloper.projects[] -> Project myProject
        /// Developer.projects will not know about Project.developers.</para>
        /// </summary>
        /// <returns>true, if to many was ised, false otherwise.</returns>
        virtual public bool IsManyToMany()
        {
            // Many-to-many only when both sides are to-many and each side's destination is the
            // other side's parent table, checked by reference.
            bool returned = false;
            if (mToMany && mInverse != null && mParentTable != null && 
                (mInverse.IsToMany() && (object)mInverse.GetDestinationTable() == (object)mParentTable &&
                 (object)mInverse.GetParentTableModel() == (object)mDestination))
            {
                returned = true;
            }

            return returned;
        }
        
        /// <summary>
        /// <para>Returns true if this relationship is a one-to-many one (e.g. Developer myDeveloper.projects[] ->
        /// Project myProject).</para>
        /// </summary>
        /// <returns>returns true if this is a one to many  relation ship</returns>
        virtual public bool IsOneToMany()
        {
            bool returned = false;
            // Any to-many relationship that is not many-to-many counts as one-to-many, including
            // one whose inverse is null.
            if (mToMany && mParentTable != null && mDestination != null && !IsManyToMany())
            {
                returned = true;
            }
            
            return returned;
        }
        
        /// <summary>
        /// <para>Returns true if this relationship is a many-to-one one (e.g. Project myProject -> Developer
        /// myDeveloper).</para>
        /// </summary>
        /// <returns>returns true if this is a many to one relationship</returns>
        virtual public bool IsManyToOne()
        {
            bool returned = false;
            // Needs an inverse that is to-many; a to-one relationship with no inverse is treated
            // as one-to-one instead.
            if (!mToMany && mParentTable != null && mDestination != null && mInverse != null &&
                mInverse.IsToMany())
            {
                returned = true;
            }
            
            return returned;
        }
        
        /// <summary>
        /// <para>Returns true if this relationship is a one-to-one one (e.g. Project myProject ->
        /// Developer myDeveloper).</para>
        /// </summary>
        /// <returns>returns true if this is a one to one relationship</returns>
        virtual public bool IsOneToOne()
        {
            bool returned = false;
            if (!mToMany && mParentTable != null && mDestination != null)
            {
                // A to-one relationship with no inverse, or with a to-one inverse, is one-to-one.
                if (mInverse == null || !(mInverse.IsToMany()))
                {
                    returned = true;
                }
            }

            return returned;
        }

        /// <summary>
        /// Internal: True or false flag for if the relationship is on the left column instead of the right.
        /// </summary>
        virtual public bool RelationshipIsOnTheLeft()
        {
            // Only meaningful after GetToManyInverseMappingTableName has computed the mapping;
            // before that it is false.
            return mRelationshipIsOnTheLeft;
        }

        /// <summary>
        /// <para>Sets the column name override. Useful if you need to create a relationship that will have it's column
        /// name set outside of generated code, or need to grab the column name in code outside that is not at table creation
        /// time.
        /// </para>
        /// </summary>
        /// <param name="colNameOverride">The column name to set this relationships property to.</param>
        virtual public void SetColumnNameOverride(otString colNameOverride)
        {
            // A null argument removes the override, and the generated column name is used again.
            mColumnNameOverride = null;
            mColumnNameOverride = colNameOverride;
        }

        /// <summary>
        /// <para>Gets the column name override. This is most useful if you used <see cref="SetColumnNameOverride"/> and need
        /// to retrieve the column name for this relationship outside of table creation time.
        /// </para>
        /// </summary>
        /// <returns>The column name override to use for this relationship.</returns>
        virtual public otString GetColumnNameOverride()
        {
            return mColumnNameOverride;
        }

        /// <summary>
        /// <para>In the tool that generates the model classes this property determines
        /// if the relationship will be "to one" or "to many".
        /// </para>
        /// </summary>
        private bool mToMany;
        
        /// <summary>
        /// <para>In the tool that generates the model classes, once both relationships
        /// have been emitted they are "linked" to each other and thus can each track
        /// the inverse relationship.
        /// </para>
        /// </summary>
        private otTableModelRelationship mInverse;
        
        /// <summary>
        /// <para>In the tool that generates the model classes, this is the table
        /// this relationship points to. Each relationship has only one destination.
        /// </para>
        /// </summary>
        private otTableModel mDestination;
        
        /// <summary>
        /// <para>In the tool that generates the model classes this is the name
        /// of the table that will be used to create a n:n relationship.</para>
        /// </summary>
        private otString mToManyAndInverseMappingTable;
        
        private otString mToManyAndInverseMappingLeftTableIdColName;
        private otString mToManyAndInverseMappingRightTableIdColName;
        /// <summary>
        /// <para>In the tool that generates the model classes this is the name
        /// of the column that will be used to link the two tables of the n:n relationship.</para>
        /// </summary>
        private otString mToManyAndInverseMappingTableIdColName;

        /// <summary>
        /// <para>In the tool that generates the model classes this is the type
        /// of action to take when this row is killed for one-to-one relationships.</para>
        /// </summary>
        private int mDeleteRule;
        
        /// <summary>
        /// <para>The table that contains this relationship.</para>
        /// </summary>
        private otTableModel mParentTable;
        
        /// <summary>
        /// <para>The name of the column to use instead of the default created by
        /// SQLite's internal methods.</para>
        /// </summary>
        private otString mColumnNameOverride;
        
        /// <summary>
        /// <para>In the tool that generates the model classes if a to-many relationship is
        /// sortable this is true. For example, the Developer can have an ordered list of
        /// Projects he has worked on.
        /// </para>
        /// </summary>
        private bool mDestinationSortable;
        
        /// <summary>
        /// <para>Internal use. Helper property in the case of many-to-many relationships
        /// embedded in one-to-many relationships that helps with alphabetizing the n:n
        /// table name.</para>
        /// </summary>
        private bool mRelationshipIsOnTheLeft;
    }
}
