/*
 * Supplies the fixed T-SQL text for an audit reporting layer. Each static read-only property
 * returns one complete query string and keeps no state, so properties can be read in any order and
 * their text never changes at run time. Detail reports join SPOA_EVENT_DETAILS to SPOA_MAIN on
 * EventId, filter on ItemType and Operation, and sort newest first. Their bracketed aliases become
 * the result's column names. Dashboard queries aggregate SPOA_MAIN, and once SPOA_THA, into
 * counts, top-ten lists and time buckets, with the window set by a @daterange variable declared
 * inside the text. Nothing is parameterised, so changing a filter or a window means editing the
 * string itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SPBGCS
{
    /// <summary>
    /// Static holder that is never instantiated. Each getter hands back its literal with no
    /// building or lookup, so repeated reads cost nothing, and because .NET strings are immutable,
    /// callers cannot alter the text they receive.
    /// </summary>
    public static class ReportQueries
    {
        /// <summary>
        /// Unfiltered history of every joined event. Who, when, operation and object type come from
        /// SPOA_MAIN, and site details come from SPOA_EVENT_DETAILS. The inner join keeps only
        /// events present in both tables, so an EventId found in just one table produces no row.
        /// Rows are ordered by the detail table's CreationTime, while the [When] column shows
        /// SPOA_MAIN._When.
        /// </summary>
        public static string SPOA_ALL_MODIFICATIONS
        {
            get
            {
                // Only the columns that carry a bracketed alias get a readable name in the result.
                // Keep the aliases stable, since each alias is the name by which the result's
                // columns can be found.
                return @"Select  
                            SPOA_EVENT_DETAILS.ObjectId[Object Name],
							SPOA_MAIN._Who[Who],
							SPOA_MAIN._When[When],
							SPOA_MAIN.Operation[Operation],
							SPOA_MAIN.ObjectClass[Object Type],
							SPOA_EVENT_DETAILS.DomainName[Site Name],
							SPOA_EVENT_Details.ObjectId[Site Url],
							SPOA_MAIN._What[What]
                        from
                            SPOA_EVENT_DETAILS inner join
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId
                        order by
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// File uploads. The leading-wildcard pattern '%Uploaded' matches any Operation that ends
        /// in Uploaded, such as FileUploaded, but not one with more text after that word. ItemType
        /// must equal 'File' exactly. Whether letter case matters in these comparisons depends on
        /// the column collation. Who and When come from the detail row's UserID and CreationTime
        /// here, not from SPOA_MAIN.
        /// </summary>
        public static string SPOA_FILE_CREATED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like '%Uploaded' and 
                            SPOA_EVENT_DETAILS.ItemType = 'File'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// File downloads. The columns, join and newest-first ordering are the same as in the
        /// upload report, and only the Operation suffix differs. No text is shared between these
        /// file reports, so a column change made to one has to be repeated in each copy.
        /// </summary>
        public static string SPOA_FILE_DOWNLOADED
        {
            get
            {
                return  @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like '%Downloaded' and 
                            SPOA_EVENT_DETAILS.ItemType = 'File'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// File deletions. Unlike the other file reports, the pattern has wildcards on both sides.
        /// Deleted may therefore appear anywhere in Operation, so an Operation that ends in Deleted
        /// matches, and so does one that continues past that word.
        /// </summary>
        public static string SPOA_FILE_DELETED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like '%Deleted%' and 
                            SPOA_EVENT_DETAILS.ItemType = 'File'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// File restores. The pattern '%Restored' is anchored at the end, so only Operation values
        /// whose last characters are Restored match, combined with ItemType 'File'.
        /// </summary>
        public static string SPOA_FILE_RESTORED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like '%Restored' and 
                            SPOA_EVENT_DETAILS.ItemType = 'File'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// File copies. The pattern '%Copied' matches Operation values that end in Copied; the
        /// columns and ordering follow the shared file-report layout.
        /// </summary>
        public static string SPOA_FILE_COPIED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like '%Copied' and 
                            SPOA_EVENT_DETAILS.ItemType = 'File'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// File moves. The pattern '%Moved' matches Operation values that end in Moved. As in every
        /// file report, ItemType must be exactly 'File'.
        /// </summary>
        public static string SPOA_FILE_MOVED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like '%Moved' and 
                            SPOA_EVENT_DETAILS.ItemType = 'File'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Sharing or permission changes on files. The pattern '%sharing%' can match several
        /// different operations, so this report adds SPOA_MAIN.Operation as an [Operation] column,
        /// which lets each row show which of them occurred. The filter order (ItemType first) makes
        /// no difference to the rows returned.
        /// </summary>
        public static string SPOA_FILE_PERMISSION_MODIFIED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_MAIN.Operation [Operation],
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.ItemType = 'File' and 
                            SPOA_EVENT_DETAILS.Operation Like '%sharing%'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// File modifications. The pattern '%modified%' matches modified anywhere in Operation, so
        /// any operation whose name contains that word is included. An [Operation] column tells the
        /// matching kinds apart.
        /// </summary>
        public static string SPOA_FILE_MODIFIED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_MAIN.Operation [Operation],
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.ItemType = 'File' and 
                            SPOA_EVENT_DETAILS.Operation Like '%modified%'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// File check-ins. The pattern '%Checkedin' matches Operation values ending in Checkedin.
        /// Whether an Operation spelled CheckedIn matches depends on the column collation being
        /// case-insensitive.
        /// </summary>
        public static string SPOA_FILE_CHECKED_IN
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like '%Checkedin' and 
                            SPOA_EVENT_DETAILS.ItemType = 'File'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// File check-outs. The pattern '%Checkedout' matches Operation values ending in
        /// Checkedout. Case handling follows the column collation, as with check-ins.
        /// </summary>
        public static string SPOA_FILE_CHECKED_OUT
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like '%Checkedout' and 
                            SPOA_EVENT_DETAILS.ItemType = 'File'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Discarded check-outs. The pattern '%CheckoutDiscarded' requires that whole phrase at the
        /// end of Operation, so it does not overlap with the check-out report's '%Checkedout'.
        /// </summary>
        public static string SPOA_FILE_CHECK_OUT_DISCARDED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [File Name], 
                            SPOA_EVENT_DETAILS.ObjectId [File Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like '%CheckoutDiscarded' and 
                            SPOA_EVENT_DETAILS.ItemType = 'File'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Folder creation. With no wildcard, LIKE 'FolderCreated' matches only that exact
        /// Operation, the same as an equality test. ItemType must be 'Folder'. The same
        /// SourceFileName and ObjectId fields used by the file reports are labelled Folder Name and
        /// Folder Location here.
        /// </summary>
        public static string SPOA_FOLDER_CREATED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [Folder Name], 
                            SPOA_EVENT_DETAILS.ObjectId [Folder Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like 'FolderCreated' and 
                            SPOA_EVENT_DETAILS.ItemType = 'Folder'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Folder deletion. This is an exact match on FolderDeleted through a LIKE with no
        /// wildcard; the columns and ordering match the folder-creation report.
        /// </summary>
        public static string SPOA_FOLDER_DELETED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [Folder Name], 
                            SPOA_EVENT_DETAILS.ObjectId [Folder Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like 'FolderDeleted' and 
                            SPOA_EVENT_DETAILS.ItemType = 'Folder'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Folder restores. This is an exact match on FolderRestored under ItemType 'Folder',
        /// sorted by the detail table's CreationTime with the newest first.
        /// </summary>
        public static string SPOA_FOLDER_RESTORED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [Folder Name], 
                            SPOA_EVENT_DETAILS.ObjectId [Folder Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like 'FolderRestored' and 
                            SPOA_EVENT_DETAILS.ItemType = 'Folder'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Folder modifications. This is an exact match on FolderModified. Unlike the
        /// file-modification report, it adds no [Operation] column, because only one Operation
        /// value can match.
        /// </summary>
        public static string SPOA_FOLDER_MODIFIED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [Folder Name], 
                            SPOA_EVENT_DETAILS.ObjectId [Folder Location], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where 
                            SPOA_EVENT_DETAILS.Operation Like 'FolderModified' and 
                            SPOA_EVENT_DETAILS.ItemType = 'Folder'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Sharing changes on document libraries. ItemType must be 'DocumentLibrary', and Operation
        /// must contain Sharing. This report has no Who or Site Name column. ObjectId is labelled
        /// [Site Url], and the [Operation] column shows which sharing operation matched.
        /// </summary>
        public static string DOCUMENT_LIBRARY_PERMISSION_MODIFIED
        {
            get
            {
                return @"SELECT 
                            SPOA_EVENT_DETAILS.SourceFileName [Document Library Name], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_MAIN.Operation [Operation], 
                            SPOA_EVENT_DETAILS.ObjectId [Site Url], 
                            SPOA_MAIN._WHAT [What]
                        FROM 
                            SPOA_EVENT_DETAILS 
                        INNER JOIN
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EventId = SPOA_MAIN.EventID
                        WHERE 
                            SPOA_EVENT_DETAILS.ItemType = 'DocumentLibrary' and 
                            SPOA_EVENT_DETAILS.Operation like '%Sharing%'
                        ORDER BY 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Sharing changes on lists. ItemType must equal 'list', and Operation must contain
        /// sharing. ObjectId is shown as [Site URL], and SPOA_MAIN.Operation is included so that
        /// each row names its specific sharing operation.
        /// </summary>
        public static string LIST_PERMISSION_MODIFIED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.SourceFileName [List Name], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
							SPOA_MAIN.Operation [Operation],
                            SPOA_EVENT_DETAILS.DomainName [Site Name],
							SPOA_EVENT_DETAILS.ObjectId [Site URL] ,
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where
                            SPOA_EVENT_DETAILS.ItemType = 'list' and 
                            SPOA_EVENT_DETAILs.Operation like '%sharing%'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Sharing changes on list items. The ItemType value 'list item' includes a space, so it
        /// has to match the stored text exactly. Operation must contain sharing, and rows are
        /// ordered by CreationTime with the newest first.
        /// </summary>
        public static string LIST_ITEM_PERMISSION_MODIFIED
        {
            get
            {
                return @"Select  
                            SPOA_EVENT_DETAILS.SourceFileName [List Item Name], 
                            SPOA_EVENT_DETAILS.ObjectId [List Item Location], 
                            SPOA_EVENT_DETAILS.UserID [Who],
                            SPOA_EVENT_DETAILS.CreationTime [When], 
							SPOA_MAIN.Operation [Operation],
                            SPOA_EVENT_DETAILS.DomainName [Site Name],
							SPOA_EVENT_DETAILS.ObjectId [Site Url],
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where
                            ItemType = 'list item' and 
                            SPOA_EVENT_DETAILs.Operation like '%sharing%'  
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// SharePoint groups created. Operation is compared with = for an exact GroupAdded match
        /// under ItemType 'group'. The group's name is read from ObjectId, not from SourceFileName
        /// as in the file reports.
        /// </summary>
        public static string SHAREPOINT_GROUP_ADDED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.ObjectId [Group Name], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        where
                            SPOA_EVENT_DETAILs.Itemtype  = 'group'
                            and SPOA_EVENT_DETAILS.Operation = 'GroupAdded'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// SharePoint groups removed. This uses an exact = match on GroupRemoved and the same
        /// columns as the group-added report.
        /// </summary>
        public static string SHAREPOINT_GROUP_REMOVED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.ObjectId [Group Name],
                            SPOA_EVENT_DETAILS.UserID [Who],
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId
                        where
                            SPOA_EVENT_DETAILs.Itemtype  = 'group'
                            and SPOA_EVENT_DETAILS.Operation = 'GroupRemoved'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// SharePoint group updates. LIKE 'GroupUpdated' has no wildcard, so it selects the same
        /// rows that = 'GroupUpdated' would.
        /// </summary>
        public static string SHAREPOINT_GROUP_UPDATED
        {
            get
            {
                return @"Select 
                            SPOA_EVENT_DETAILS.ObjectId [Group Name],
                            SPOA_EVENT_DETAILS.UserID [Who],
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        from 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId
                        where
                            SPOA_EVENT_DETAILs.Itemtype  = 'group'
                            and SPOA_EVENT_DETAILS.Operation like 'GroupUpdated'
                        order by 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Members added to a SharePoint group. These rows are also stored under ItemType 'group'
        /// and are told apart from group-level events only by the exact Operation value
        /// AddedToGroup.
        /// </summary>
        public static string SHAREPOINT_MEMBER_ADDED_TO_GROUP
        {
            get
            {
                return @"SELECT 
                            SPOA_EVENT_DETAILS.ObjectId [Group Name], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        FROM 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        WHERE
                            SPOA_EVENT_DETAILs.Itemtype  = 'group'
                            and SPOA_EVENT_DETAILS.Operation = 'AddedToGroup'
                        ORDER BY 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Members removed from a SharePoint group. This is an exact match on RemovedFromGroup
        /// under ItemType 'group', sorted newest first by CreationTime.
        /// </summary>
        public static string SHAREPOINT_MEMBER_REMOVED_FROM_GROUP
        {
            get
            {
                return @"SELECT 
                            SPOA_EVENT_DETAILS.ObjectId [Group Name], 
                            SPOA_EVENT_DETAILS.UserID [Who], 
                            SPOA_EVENT_DETAILS.CreationTime [When], 
                            SPOA_EVENT_DETAILS.DomainName [Site Name], 
                            SPOA_MAIN._What [What] 
                        FROM 
                            SPOA_EVENT_DETAILS inner join 
                            SPOA_MAIN on SPOA_EVENT_DETAILS.EVENTID = SpoA_MAIN.EventId 
                        WHERE
                            SPOA_EVENT_DETAILs.Itemtype  = 'group'
                            and SPOA_EVENT_DETAILS.Operation = 'RemovedFromGroup'
                        ORDER BY 
                            SPOA_EVENT_DETAILS.CreationTime DESC";
            }
        }

        /// <summary>
        /// Site collections created. The join starts from SPOA_MAIN, but for an inner join the
        /// table order does not change which rows are returned. The URL, Who, When and What come
        /// from SPOA_MAIN (ObjectPath, _Who, _When, _What), and the sort uses SPOA_MAIN._when
        /// rather than the detail table's CreationTime.
        /// </summary>
        public static string SHAREPOINT_SITE_COLLECTION_CREATED
        {
            get
            {
                return @"select 
                            SPOA_EVENT_DETAILS.SourcefileName [Site Collection Name], 
                            SPOA_MAIN.ObjectPath [Site Collection URL], 
                            SPOA_MAIN._Who [Who], 
                            Spoa_main._WHEN [When], 
                            spoa_main._what [What]
                        from
                            SPOA_main inner join 
                            SPOA_EVENT_DETAILS on SPOA_MAIN.EventID = SPOA_EVENT_DETAILS.EVENTID
                        where 
                            SPOA_EVENT_DETAILS.ItemType = 'Site Collection' and 
                            SPOA_EVENT_DETAILS.Operation = 'SiteCollectionCreated'
                        order by 
                            SPOA_MAIN._when DESC";
            }
        }

        /// <summary>
        /// Site collection admins added. This is an exact match on SiteCollectionAdminAdded under
        /// ItemType 'Site Collection'. All columns except the name come from SPOA_MAIN, and rows
        /// are sorted by its _WHEN with the newest first.
        /// </summary>
        public static string SHAREPOINT_SITE_COLLECTION_ADMIN_ADDED
        {
            get
            {
                return @"SELECT 
                            SPOA_EVENT_DETAILS.SourcefileName [Site Collection Name], 
                            SPOA_MAIN.ObjectPath [Site Collection URL], 
                            SPOA_MAIN._WHO [Who], 
                            SPOA_MAIN._WHEN [When], 
                            SPOA_MAIN._WHAT [What]
                        FROM
                            SPOA_MAIN INNER JOIN 
                            SPOA_EVENT_DETAILS on SPOA_MAIN.EventID = SPOA_EVENT_DETAILS.EVENTID
                        WHERE 
                            SPOA_EVENT_DETAILS.ItemType = 'Site Collection' and 
                            SPOA_EVENT_DETAILS.Operation = 'SiteCollectionAdminAdded'
                        ORDER BY 
                            SPOA_MAIN._WHEN DESC";
            }
        }

        /// <summary>
        /// Site collection admins removed. It mirrors the admin-added report, with only the
        /// Operation value changed to SiteCollectionAdminRemoved.
        /// </summary>
        public static string SHAREPOINT_SITE_COLLECTION_ADMIN_REMOVED
        {
            get
            {
                return @"SELECT 
                            SPOA_EVENT_DETAILS.SourcefileName [Site Collection Name], 
                            SPOA_MAIN.ObjectPath [Site Collection URL], 
                            SPOA_MAIN._WHO [Who], 
                            SPOA_MAIN._WHEN [When], 
                            SPOA_MAIN._WHAT [What]
                        FROM
                            SPOA_MAIN INNER JOIN 
                            SPOA_EVENT_DETAILS on SPOA_MAIN.EventID = SPOA_EVENT_DETAILS.EVENTID
                        WHERE 
                            SPOA_EVENT_DETAILS.ItemType = 'Site Collection' and 
                            SPOA_EVENT_DETAILS.Operation = 'SiteCollectionAdminRemoved'
                        ORDER BY 
                            SPOA_MAIN._WHEN DESC";
            }
        }

        /// <summary>
        /// Every event under ItemType 'Sharing and access', with no Operation filter, plus the
        /// client IP shown as [From]. There is no ORDER BY, so the server chooses the row order.
        /// The time column is aliased [_When] rather than [When], so anything that reads the result
        /// by column name must use that exact alias.
        /// </summary>
        public static string SHAREPOINT_SHARING_AND_ACCESS_REPORTS
        {
            get
            {
                return @"SELECT
                            SPOA_EVENT_DETAILS.ObjectID [Object Name], 
                            SPOA_MAIN._Who [Who], 
                            SPOA_MAIN._When [_When], 
                            SPOA_MAIN.Operation [Operation], 
                            SPOA_MAIN.ObjectPath [Site URL], 
                            SPOA_Main._What [What], 
                            SPOA_EVENT_DETAILS.ClientIp [From]
                        from 
                            SPOA_MAIN inner join 
                            SPOA_EVENT_DETAILS on SPOA_MAIN.EventId = SPOA_EVENT_DETAILS.EventID
                        where 
                            SPOA_EVENT_DETAILS.itemType = 'Sharing and access'";
            }
        }

        /// <summary>
        /// A single scalar count of events from SPOA_THA. DATEDIFF(day, ...) counts midnight
        /// boundaries crossed, not 24-hour spans, so &lt;= 1 covers today's date and the previous
        /// calendar date. For example, a _when at 00:05 yesterday, checked at 23:50 today, gives 1
        /// and is counted, while one from two dates back gives 2 and is not.
        /// </summary>
        public static string SHAREPOINT_TOTAL_CHANGES_MADE_TODAY
        {
            get
            {
                return @"select 
                            Count(EventId) 
                        from 
                            SPOA_THA 
                        where 
                            (Datediff(day, _when, getDate()) <= 1)";
            }
        }

        /// <summary>
        /// One row per distinct Criticality value, with the number of SPOA_MAIN events for each.
        /// Rows whose Criticality is NULL form their own group. COUNT(Eventid) skips NULL ids, and
        /// the count column has no alias, so it comes back unnamed.
        /// </summary>
        public static string SHAREPOINT_CHANGES_BY_CRITICALITY
        {
            get
            {
                return "Select Criticality, Count(Eventid) from SPOA_MAIN Group by Criticality";
            }
        }

        public static string SHAREPOINT_TOP_CHANGE_OBJECTS
        {
            get
            {
                return @"declare @daterange int;
                        Set @daterange = 31
                        Select 
                            top(10) ObjectClass, 
                            count(EventId) as Changes 
                        from 
                            SPOA_MAIN  
                        where 
                            datediff(day, _when, GetDate()) <= @dateRange 
                        Group by 
                            ObjectClass 
                        order by 
                            Changes Desc";
            }
        }

        /// <summary>
        /// The ten _who values with the most events over the same 31-boundary window, returned as
        /// Admin and Changes and sorted by count descending. The ORDER BY may use the Changes alias
        /// because SQL Server allows select-list aliases there.
        /// </summary>
        public static string SHAREPOINT_TOP_ADMINS
        {
            get
            {
                return @"declare @daterange int;
                        Set @daterange = 31
                        Select 
                            top(10) _who as Admin, 
                            count(EventId) as Changes
                        from 
                            SPOA_MAIN  
                        where
                            datediff(day, _when, GetDate()) <= @dateRange
                        Group by 
                            _who 
                        order by 
                            Changes Desc";
            }
        }

        public static string SHAREPOINT_ALL_CHANGES_TRENDS
        {
            get
            {
                return @"DECLARE @daterange int;
                        SET @daterange = 31
                        IF @daterange > 1
                            BEGIN
                                SELECT 
                                    top (@daterange) CONVERT(date, _when) as dt, 
                                    Count (EventId) as changes 
                                FROM 
                                    SPOA_MAIN 
                                WHERE 
                                    datediff(day, _when, GetDate()) <= @daterange 
                                GROUP BY 
                                    CONVERT(Date, _when)
                            ORDER BY 
                                Dt 
                            END
                            ELSE
                                BEGIN
                                    SELECT 
                                        dateadd(hour, datediff(hour, 0, _when), 0) as TimeStampHour, 
                                        Count(EventId)
                                    FROM SPOA_MAIN
                                    WHERE datediff(day, _when, GetDate()) <= @daterange
                                        GROUP BY dateadd(hour, datediff(hour, 0, _when), 0)
                                        ORDER BY dateadd(hour, datediff(hour, 0, _when), 0)
                                END";
            }
        }

        /// <summary>
        /// Event totals per Operation for site collections. The strict &lt; 100 admits DATEDIFF
        /// values 0 to 99, meaning today and the previous 99 calendar dates. The query has no TOP
        /// and no ORDER BY, so it returns every matching operation in an order the server chooses.
        /// </summary>
        public static string SHAREPOINT_TOP_10_SITE_COLLECTION_MODIFICATIONS
        {
            get
            {
                return @"DECLARE @daterange int;
                        SET @daterange = 100;
                        SELECT 
                            Operation, 
                            COUNT(eventid) as [Event Count] 
                        from 
                            SPOA_MAIN  
                        where 
                            (ObjectClass = 'Site Collection' and (dateDiff(day, _when, GetDate()) < @daterange )) 
                        group by 
                            operation";
            }
        }

        /// <summary>
        /// Trend of events whose ObjectClass is 'file'. Because SET gives 1, the IF is false and
        /// the hourly branch runs, bucketing today's and yesterday's events by hour. Raising the
        /// SET value above 1 switches to daily rows, with TOP capping their number.
        /// </summary>
        public static string SHAREPOINT_TOP_10_DOCUMENT_MODIFICATIONS_TRENDS
        {
            get
            {
                return @"DECLARE @daterange int;
                        SET @daterange = 1
                        IF @daterange > 1
                            BEGIN
                                SELECT 
                                    top (@daterange) CONVERT(date, _when) as dt, 
                                    Count (EventId) as changes 
                                FROM 
                                    SPOA_MAIN 
                                WHERE 
                                    (datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'file')
                                GROUP BY 
                                    CONVERT(Date, _when)
                            ORDER BY 
                                Dt 
                            END
                            ELSE
                                BEGIN
                                    SELECT 
                                        dateadd(hour, datediff(hour, 0, _when), 0) as TimeStampHour, 
                                        Count(EventId)
                                    FROM SPOA_MAIN
                                    Where 
										(datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'file')
                                    GROUP BY dateadd(hour, datediff(hour, 0, _when), 0)
                                    ORDER BY dateadd(hour, datediff(hour, 0, _when), 0)
                                END";
            }
        }

        public static string SHAREPOINT_TOP_DOCUMENT_LIBRARY_MODIFICATIONS
        {
            get
            {
                return @"DECLARE @daterange int;
                        SET @daterange = 1
                        IF @daterange > 1
                            BEGIN
                                SELECT 
                                    top (@daterange) CONVERT(date, _when) as dt, 
                                    Count (EventId) as changes 
                                FROM 
                                    SPOA_MAIN 
                                WHERE 
                                    (datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'DocumentLibrary')
                                GROUP BY 
                                    CONVERT(Date, _when)
                            ORDER BY 
                                Dt 
                            END
                            ELSE
                                BEGIN
                                    SELECT 
                                        dateadd(hour, datediff(hour, 0, _when), 0) as TimeStampHour, 
                                        Count(EventId)
                                    FROM SPOA_MAIN
                                    Where 
										(datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'DocumentLibrary')
                                    GROUP BY dateadd(hour, datediff(hour, 0, _when), 0)
                                    ORDER BY dateadd(hour, datediff(hour, 0, _when), 0)
                                END";
            }
        }

        /// <summary>
        /// The trend template filtered to ObjectClass 'List'. The value in SET decides between the
        /// daily branch (above 1) and the hourly branch (1 or less), which is chosen here.
        /// </summary>
        public static string SHAREPOINT_TOP_LIST_MODIFICATIONS
        {
            get
            {
                return @"DECLARE @daterange int;
                        SET @daterange = 1
                        IF @daterange > 1
                            BEGIN
                                SELECT 
                                    top (@daterange) CONVERT(date, _when) as dt, 
                                    Count (EventId) as changes 
                                FROM 
                                    SPOA_MAIN 
                                WHERE 
                                    (datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'List')
                                GROUP BY 
                                    CONVERT(Date, _when)
                            ORDER BY 
                                Dt 
                            END
                            ELSE
                                BEGIN
                                    SELECT 
                                        dateadd(hour, datediff(hour, 0, _when), 0) as TimeStampHour, 
                                        Count(EventId)
                                    FROM SPOA_MAIN
                                    Where 
										(datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'List')
                                    GROUP BY dateadd(hour, datediff(hour, 0, _when), 0)
                                    ORDER BY dateadd(hour, datediff(hour, 0, _when), 0)
                                END";
            }
        }

        /// <summary>
        /// The trend template filtered to ObjectClass 'Folder'. The ObjectClass filter appears in
        /// both branches, so any change to it has to be made twice to keep daily and hourly results
        /// consistent.
        /// </summary>
        public static string SHAREPOINT_TOP_FOLDER_MODIFICATIONS
        {
            get
            {
                return @"DECLARE @daterange int;
                        SET @daterange = 1
                        IF @daterange > 1
                            BEGIN
                                SELECT 
                                    top (@daterange) CONVERT(date, _when) as dt, 
                                    Count (EventId) as changes 
                                FROM 
                                    SPOA_MAIN 
                                WHERE 
                                    (datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'Folder')
                                GROUP BY 
                                    CONVERT(Date, _when)
                            ORDER BY 
                                Dt 
                            END
                            ELSE
                                BEGIN
                                    SELECT 
                                        dateadd(hour, datediff(hour, 0, _when), 0) as TimeStampHour, 
                                        Count(EventId)
                                    FROM SPOA_MAIN
                                    Where 
										(datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'Folder')
                                    GROUP BY dateadd(hour, datediff(hour, 0, _when), 0)
                                    ORDER BY dateadd(hour, datediff(hour, 0, _when), 0)
                                END";
            }
        }

        /// <summary>
        /// The trend template filtered to ObjectClass 'Site Collection', including the space. With
        /// SET at 1, it produces hourly buckets over today and yesterday.
        /// </summary>
        public static string SHAREPOINT_TOP_SITE_COLLECTION_MODIFICATIONS_TRENDS
        {
            get
            {
                return @"DECLARE @daterange int;
                        SET @daterange = 1
                        IF @daterange > 1
                            BEGIN
                                SELECT 
                                    top (@daterange) CONVERT(date, _when) as dt, 
                                    Count (EventId) as changes 
                                FROM 
                                    SPOA_MAIN 
                                WHERE 
                                    (datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'Site Collection')
                                GROUP BY 
                                    CONVERT(Date, _when)
                            ORDER BY 
                                Dt 
                            END
                            ELSE
                                BEGIN
                                    SELECT 
                                        dateadd(hour, datediff(hour, 0, _when), 0) as TimeStampHour, 
                                        Count(EventId)
                                    FROM SPOA_MAIN
                                    Where 
										(datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'Site Collection')
                                    GROUP BY dateadd(hour, datediff(hour, 0, _when), 0)
                                    ORDER BY dateadd(hour, datediff(hour, 0, _when), 0)
                                END";
            }
        }

        /// <summary>
        /// The trend template filtered to ObjectClass 'Group'. Hourly buckets come from the ELSE
        /// branch, and each bucket is truncated to the start of its hour.
        /// </summary>
        public static string SHAREPOINT_TOP_GROUP_MODIFICATION_TRENDS
        {
            get
            {
                return @"DECLARE @daterange int;
                        SET @daterange = 1
                        IF @daterange > 1
                            BEGIN
                                SELECT 
                                    top (@daterange) CONVERT(date, _when) as dt, 
                                    Count (EventId) as changes 
                                FROM 
                                    SPOA_MAIN 
                                WHERE 
                                    (datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'Group')
                                GROUP BY 
                                    CONVERT(Date, _when)
                            ORDER BY 
                                Dt 
                            END
                            ELSE
                                BEGIN
                                    SELECT 
                                        dateadd(hour, datediff(hour, 0, _when), 0) as TimeStampHour, 
                                        Count(EventId)
                                    FROM SPOA_MAIN
                                    Where 
										(datediff(day, _when, GetDate()) <= @daterange) and (ObjectClass = 'Group')
                                    GROUP BY dateadd(hour, datediff(hour, 0, _when), 0)
                                    ORDER BY dateadd(hour, datediff(hour, 0, _when), 0)
                                END";
            }
        }

        public static string SHAREPOINT_TOP_PERMISSIONS_MODIFICATION_TRENDS
        {
            get
            {
                return @"DECLARE @daterange int;
                        SET @daterange = 31
                        IF @daterange > 1
                            BEGIN
                                SELECT 
                                    top (@daterange) CONVERT(date, _when) as dt, 
                                    Count (EventId) as changes 
                                FROM 
                                    SPOA_MAIN 
                                WHERE 
                                    (datediff(day, _when, GetDate()) <= @daterange) and (Operation  like '%Shar%')
                                GROUP BY 
                                    CONVERT(Date, _when)
                            ORDER BY 
                                Dt 
                            END
                            ELSE
                                BEGIN
                                    SELECT 
                                        dateadd(hour, datediff(hour, 0, _when), 0) as TimeStampHour, 
                                        Count(EventId)
                                    FROM SPOA_MAIN
                                    Where 
										(datediff(day, _when, GetDate()) <= @daterange) and (operation like '%Shar%')
                                    GROUP BY dateadd(hour, datediff(hour, 0, _when), 0)
                                    ORDER BY dateadd(hour, datediff(hour, 0, _when), 0)
                                END";
            }
        }
    }
}
