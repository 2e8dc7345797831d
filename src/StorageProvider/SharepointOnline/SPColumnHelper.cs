/*
 * Checks a column name against one shared static list of names and reports whether that column is
 * required; there is no other state or logic.
 */
using System;
using System.Collections.Generic;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline
{
    /// <summary>
    /// 
    /// There are columns which should be ignored when updating/copying an item in SharePoint Online
    /// 
    /// </summary>
    class SPColumnHelper
    {
        /// <summary>
        /// The list is shared and static, and IsColumnRequired reads it on each call. Any name
        /// added here is reported as not required to every caller.
        /// </summary>
        internal static List<string> ignoreItemProperties = 
            new List<string>() { "ID", "FileLeafRef", "ContentTypeId", "ContentType", "Author",
            "Modified","Editor","_ModerationStatus","FileRef","FileDirRef","Last_x0020_Modified","Created_x0020_Date","File_x0020_Size",
            "FSObjType","SortBehavior","PermMask","CheckedOutUserId","IsCheckedoutToLocal","UniqueId",
            "ProgId","ScopeId","VirusStatus","CheckedOutTitle","_CheckinComment","_EditMenuTableStart",
            "_EditMenuTableStart2","_EditMenuTableEnd","LinkFilenameNoMenu","LinkFilename",
            "LinkFilename2","ServerUrl","EncodedAbsUrl","BaseName","MetaInfo","_Level","_IsCurrentVersion",
            "ItemChildCount","FolderChildCount","SelectTitle","SelectFilename","owshiddenversion","_UIVersion",
            "_UIVersionString","Order","GUID","WorkflowVersion","ParentVersionString","ParentLeafName","ParentUniqueId",
            "StreamHash","Combine","RepairDocument","Modified_x0020_By","Created_x0020_By","File_x0020_Type",
            "Created","DocIcon",
            "FileSizeDisplay","ItemName","ItemModified","ItemSize","ItemType","_ModerationComments",
            "HTML_x0020_File_x0020_Type","_SourceUrl","_SharedFileIndex","Title","TemplateUrl","xd_ProgID","xd_Signature","_HasCopyDestinations",
            "_CopySource","CheckoutUser","SyncClientId","LinkCheckedOutTitle","AppAuthor","AppEditor","Edit",
            "InstanceID", "WorkflowInstanceID","DocConcurrencyNumber","Attachments","LinkTitleNoMenu",
            "LinkTitle", "LinkTitle2","BackgroundImageLocation","Description","LinkLocation","LaunchBehavior","TileOrder",
            "BackgroundImageClusterX", "BackgroundImageClusterY"
            };

        /// <summary>
        /// Returns false only when the name is in ignoreItemProperties. Any other name, including
        /// one SharePoint does not know, is treated as required.
        /// </summary>
        public static bool IsColumnRequired(string columnname)
        {
            // Contains scans the list linearly and compares strings ordinally and
            // case-sensitively. For example, "title" does not match "Title", so it returns true. A
            // null name also returns true.
            if (ignoreItemProperties.Contains(columnname))
            {
                return false;
            }
            return true;
        }
    }
}
