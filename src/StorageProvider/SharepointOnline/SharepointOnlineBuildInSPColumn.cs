using System;
using System.Collections.Generic;
using AppLimit.CloudComputing.SharpBox.Exceptions;

/// <summary>
/// 
/// This file includes all the column types exposed by SharePoint Online
/// 
/// </summary>

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline
{
    internal class SPColumn
    {
        public SPColumn()
        {
            IsReadOnly = false;
        }

        public string ColumnName { get; set; }
        public string DisplayName { get; set; }
        public SPColumnType Type { get; set; }
        public string DefaultValue { get; set; }
        public bool IsReadOnly { get; set; }
        public bool Hidden { get; set; }

        public virtual bool IsValueValid(string value)
        {
            return true;
        }

        public virtual List<string> GetSupportedValues()
        {
            return null;
        }

        public bool SupportMultipleInput { get; set; }
    }


    /// <summary>
    /// 
    /// Number column accepting values between Min and Max
    /// 
    /// </summary>
    internal class SPNumberColumn : SPColumn
    {
        public SPNumberColumn()
            : base()
        {
            Type = SPColumnType.Number;
        }

        public double Max { get; set; }
        public double Min { get; set; }

        public override bool IsValueValid(string value)
        {
            // Double.TryParse uses the current culture; null, empty or non-numeric text is not valid.
            double i;
            if (!Double.TryParse(value, out i))
            {
                return false;
            }
            // Both bounds are inclusive: with Min 0 and Max 10, "0" and "10" pass and "10.5"
            // fails.
            if (i <= Max && i >= Min)
            {
                return true;
            }
            return false;
        }

        public override List<string> GetSupportedValues()
        {
            // Returns the two bounds rather than every allowed value, formatted with the current
            // culture, e.g. { "0", "10" }.
            return new List<string>() { Min.ToString(), Max.ToString() };
        }
    }

    internal class SPColumnWithSupportedValues : SPColumn
    {
        public SPColumnWithSupportedValues()
            : base()
        {
            SupportedValues = new List<string>();
        }

        public List<string> SupportedValues { get; set; }

        public override bool IsValueValid(string value)
        {
            // An exact, case-sensitive string match, so "1.0" or " 1" fail even where "1" is
            // listed.
            if (SupportedValues.Contains(value))
            {
                return true;
            }
            return false;
        }

        public override List<string> GetSupportedValues()
        {
            // Returns the live list, so a caller that adds to it also changes what IsValueValid
            // accepts.
            return SupportedValues;
        }
    }


    /// <summary>
    /// 
    /// Boolean column accepting the values "0" and "1"
    /// 
    /// </summary>
    internal class SPBooleanColumn : SPColumnWithSupportedValues
    {
        public SPBooleanColumn()
            : base()
        {
            Type = SPColumnType.Boolean;
            // A yes/no value is accepted only as the text "0" or "1".
            SupportedValues.Add("0");
            SupportedValues.Add("1");
        }

        public string ListGuid { get; set; }
    }

    internal class SPLookupColumn : SPColumnWithSupportedValues
    {
        public SPLookupColumn()
            : base()
        {
            Type = SPColumnType.Lookup;
        }

        public string ListGuid { get; set; }
    }

    /// <summary>
    /// 
    /// Taxonomy column
    /// 
    /// It can contain one or more taxonomy terms
    /// </summary>
    internal class SPTaxonomyColumn : SPColumnWithSupportedValues
    {
        public SPTaxonomyColumn()
            : base()
        {
        }

        /// <summary>
        /// Taxonomy terms by name
        /// </summary>
        public Dictionary<String, SPTaxonomyTerm> TermDict { get; set; }

        public SPTaxonomyTerm RootTerm { get; set; }

        /// <summary>
        /// TermDict must be set before this is called, since it is never initialised here.
        /// </summary>
        public override List<string> GetSupportedValues()
        {
            List<string> SupportedValues = new List<string>();

            foreach (SPTaxonomyTerm t in TermDict.Values)
            {
                // Term set nodes are roots of the tree, not selectable terms, so they are left
                // out.
                if (!(t is SPTaxonomyTermSet))
                {
                    // Each entry takes the form WWSID;#Name, e.g. "3;#Blue" for a term with WWSID
                    // 3 named Blue.
                    SupportedValues.Add(t.WWSID + ";#" + t.Name);
                }
            }
            return SupportedValues;
        }

        /// <summary>
        /// Returns the term name and the term guid separated by '|'
        /// </summary>
        /// <param name="termName">name of the term</param>
        /// <returns>term name and guid</returns>
        public string GetValueForInternalField(string termName)
        {
            // This instance is replaced by TryGetValue, which writes null when the name is not
            // found.
            SPTaxonomyTerm term = new SPTaxonomyTerm();


            if (!TermDict.TryGetValue(termName, out term))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, "No term of this name!", termName);
            }

            // For a term named Blue with Guid g, this gives "Blue|g".
            return term.Name + "|" + term.Guid;
        }

    }

    /// <summary>
    /// 
    /// SPTaxonomyTerm is a term defined in SharePoint Online
    /// 
    /// A taxonomy term is a node inside a tree
    /// - Parent: the parent term, null for the root term
    /// - Children: the child terms, never null
    /// 
    /// </summary>
    public class SPTaxonomyTerm
    {
        /// <summary>
        /// Children is created here so a new term never starts with a null list.
        /// </summary>
        internal SPTaxonomyTerm()
        {
            Children = new List<SPTaxonomyTerm>();
        }
        internal string WWSID { get; set; }
        internal string Guid { get; set; }

        public string Name { get; set; }

        public SPTaxonomyTerm Parent { get; internal set; }
        public List<SPTaxonomyTerm> Children { get; internal set; }

    }

    /// <summary>
    /// 
    /// Root node in taxonomy tree
    /// 
    /// </summary>
    public class SPTaxonomyTermSet : SPTaxonomyTerm
    {
        public SPTaxonomyTermSet()
        {
        }
    }

    /// <summary>
    /// Content type is tagged at runtime from the underlying structure
    /// </summary>
    public class SharepointOnlineContentType
    {
        public SharepointOnlineContentType()
        {
        }

        public static readonly string List = "List";
        public static readonly string Folder = "Folder";
        public static readonly string File = "File";
        public static readonly string Root = "Root";
    }

    /// <summary>
    /// Sharepoint Online content information
    /// </summary>
    public class SharepointOnlineContentProp
    {
        public SharepointOnlineContentProp()
        {
        }

        /// <summary>
        /// These keys are stored as property names on each item and must match wherever the same
        /// properties are read back.
        /// </summary>
        public static readonly string PropType = "PROP_TYPE";
        public static readonly string PropId = "PROP_ID";
        public static readonly string PropName = "PROP_NAME";
        public static readonly string PropRootFolder = "PROP_ROOT_FOLDER";
        public static readonly string PropUrl = "PROP_URL";
        public static readonly string PropFileSize = "PROP_FILE_SIZE";
        public static readonly string PropXml = "PROP_XML";
        public static readonly string PropColumns = "PROP_Columns";
        public static readonly string PropIsDocumentLibrary = "PROP_Is_Document_Library";
    }
}
