using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
{
    /// <summary>
    /// Provides rows and columns from XML data.
    /// </summary>
    public class XmlDataProvider : IRequireStringAmbient, IRandomAccessDataProvider, IDataProvider, IIndexableEnumerable, IEnumerable
    {
        // The underlying XmlDocument.
        private XmlDocument xmlDoc;
        // Whether to display each node as a column or a row.
        private bool rowsAsElements;
        // The COLUMNS node found when loaded through an IEnumerable.
        private XPathNavigator rootNode;
        // The row nodes when loaded through an XmlNodeList or an IEnumerable.
        private IEnumerable nodeList;
        // The user-defined columns.
        private XmlColumnCollection columns;

        // The string ambient.
        private IStringAmbient stringAmbient;

        // The date format to use when performing date math. Defaulted to the short
        // date pattern of the culture when not assigned.
        private string dateFormat;
        // The culture used for type name conversions and the default date format.
        private CultureInfo culture;
        // A flag used to track whether or not the RowsAsElements property was assigned.
        private bool rowsAsElementsSetByUser;

        /// <summary>
        /// Initializes a new instance of XmlDataProvider with no backing XmlDocument.
        /// To load a document, use LoadXml, Load(string), Load(Stream), Load(XmlNodeList),
        /// or Load(IEnumerable).
        /// </summary>
        public XmlDataProvider()
        {
            // The document starts empty, so DocumentElement stays null until one of the Load
            // methods succeeds.
            xmlDoc = new XmlDocument();
            Culture = new CultureInfo("en-US");
            dateFormat = null;
            nodeList = null;
            RowsAsElementsSetByUser = false;
        }

        #region IRequireStringAmbient Members

        void IRequireStringAmbient.SetAmbient(IStringAmbient ambient)
        {
            stringAmbient = ambient;
        }

        #endregion

        /// <summary>
        /// Gets or sets the format of dates contained in the provider.
        /// </summary>
        public String DateFormat
        {
            get { return dateFormat; }
            set { dateFormat = value; }
        }

        /// <summary>
        /// Gets or sets the culture to use when performing culture-specific operations.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                return culture;
            }
            set
            {
                culture = value;
            }
        }

        /// <summary>
        /// Gets whether the RowsAsElements property was assigned explicitly.
        /// </summary>
        internal bool RowsAsElementsSetByUser
        {
            get
            {
                return rowsAsElementsSetByUser;
            }
            private set
            {
                rowsAsElementsSetByUser = value;
            }
        }
        /// <summary>
        /// Gets or sets whether nodes are interpreted as rows (with each child node as
        /// a column) or as columns (every child node as a member of a single row).
        /// </summary>
        public bool RowsAsElements
        {
            get
            {
                return rowsAsElements;
            }
            set
            {
                // The flag is set even when the assigned value equals the current one, because it
                // records that an assignment happened.
                rowsAsElements = value;

                // Set the flag because the user has explicitly set a value.
                RowsAsElementsSetByUser = true;
            }
        }

        /// <summary>
        /// Loads XML content from a string. This invalidates and replaces any existing
        /// XmlDocument stored in the provider.
        /// </summary>
        /// <param name="xml">The string containing XML content to load.</param>
        public void LoadXml(string xml)
        {
            // Rows are read from this document only while nodeList is null.
            xmlDoc.LoadXml(xml);
        }

        /// <summary>
        /// Loads XML content from a file. This invalidates and replaces any existing
        /// XmlDocument stored in the provider.
        /// </summary>
        /// <param name="fileName">The path of the XML file to load.</param>
        public void Load(string fileName)
        {
            xmlDoc.Load(fileName);
        }

        /// <summary>
        /// Loads XML content from a <see cref="Stream">Stream</see>. This invalidates and
        /// replaces any existing XmlDocument stored in the provider.
        /// </summary>
        /// <param name="stream">The <see cref="Stream">Stream</see> containing the XML to load.</param>
        public void Load(Stream stream)
        {
            xmlDoc.Load(stream);
        }

        /// <summary>
        /// Loads XML content from an <see cref="XmlNodeList">XmlNodeList</see>. Rows are
        /// then taken from the node list instead of the XmlDocument.
        /// </summary>
        /// <param name="nodeList">The <see cref="XmlNodeList">XmlNodeList</see>.</param>
        public void Load(XmlNodeList nodeList)
        {
            // The document is not cleared. Rows come from this list for as long as nodeList is
            // set, even after a later LoadXml or Load.
            this.nodeList = nodeList;
        }

        /// <summary>
        /// Loads XML content from an Enumerable of XmlNodes. A COLUMNS node defines the
        /// columns and ROW nodes are taken as rows.
        /// </summary>
        /// <param name="enumerable">The <see cref="IEnumerable">IEnumerable</see>.</param>
        public void Load(IEnumerable enumerable)
        {
            XPathNavigator navigator;
            List<XPathNavigator> list = new List<XPathNavigator>();
            
            foreach (IXPathNavigable item in enumerable)
            {
                navigator = item.CreateNavigator();
                // Node names are compared case-insensitively. A later COLUMNS node replaces an
                // earlier one, and nodes with any other name are ignored.
                if (navigator.Name.Equals("COLUMNS", StringComparison.OrdinalIgnoreCase))
                    rootNode = navigator;
                else if (navigator.Name.Equals("ROW", StringComparison.OrdinalIgnoreCase))
                    list.Add(navigator);
            }
            
            // With no ROW nodes, nodeList keeps its previous value, which may be null, so rows
            // then come from the XmlDocument.
            if (list.Count > 0)
                nodeList = list;
        }

        /// <summary>
        /// Gets a collection of user-defined columns as XmlColumn objects.
        /// </summary>
        public XmlColumnCollection Columns
        {
            get
            {
                if (columns == null)
                    columns = new XmlColumnCollection();

                return columns;
            }
        }

        ItemProperties IDataProvider.GetItemProperties()
        {
            XPathNodeIterator columnIterator = null;
            XmlElement xmlElem = null;
            int newColCount = 0;
            PropertyDescriptor[] newProps = null;

            // DateFormat is filled in lazily here, from the Culture in effect at the first call.
            // After that it is no longer null, so a later change to Culture does not change the
            // date format.
            if (DateFormat == null)
                DateFormat = Culture.DateTimeFormat.ShortDatePattern;

            // User-defined columns take precedence over any COLUMNS section. Their types are used
            // as given, without string conversion.
            if (columns != null && columns.Count > 0)
            {
                newProps = new PropertyDescriptor[this.columns.Count];

                foreach (XmlColumn col in this.columns)
                    newProps[newColCount++] = new XmlColumnDescriptor(this, col.Name, col.Type, col.Description);
            }
            else
            {
                // A COLUMNS node captured by Load(IEnumerable) wins over a COLUMNS element in the
                // document. Only a direct child of the document element is looked up.
                if (rootNode != null)
                    columnIterator = rootNode.SelectChildren("COLUMN", rootNode.NamespaceURI);
                else if (xmlDoc.DocumentElement != null)
                    xmlElem = xmlDoc.DocumentElement["COLUMNS"];

                if (xmlElem != null)
                {
                    XPathNavigator xn = xmlElem.CreateNavigator();
                    columnIterator = xn.SelectChildren("COLUMN", xn.NamespaceURI);
                }

                if (columnIterator != null)
                {
                    // The array is sized from the iterator's count. Every COLUMN child must yield
                    // a descriptor or throw, so no slot is left null.
                    newProps = new PropertyDescriptor[columnIterator.Count];
                    string name, type, desc;

                    while (columnIterator.MoveNext())
                    {
                        XPathNavigator n = columnIterator.Current;
                        name = n.GetAttribute("NAME", n.NamespaceURI);
                        type = n.GetAttribute("TYPE", n.NamespaceURI);
                        desc = n.GetAttribute("DESCRIPTION", n.NamespaceURI);

                        // An empty NAME or TYPE attribute counts the same as a missing one.
                        // DESCRIPTION may be empty.
                        if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(type))
                            newProps[newColCount++] = new XmlColumnDescriptor(this, name, ConvertStringToType(type), desc);
                        else
                            throw new Exception(GetStringFromTable("InvalidColumnAttrs"));
                    }
                }
            }

            // Zero columns is an error, including an empty COLUMNS section or a document with none
            // at all.
            if (newProps == null || newProps.Length == 0)
                throw new Exception(GetStringFromTable("InvalidXmlFile"));

            return new ItemProperties(newProps);
        }

        private Type ConvertStringToType(string typestring)
        {
            int typeValue;
            
            // The name-to-index table is shared through LookupTables and built only on the first
            // call. Later calls reuse it.
            if (LookupTables.ItemIndexes == null)
            {
                Dictionary<string, int> dictionary = new Dictionary<string, int>(9); // Number of data types in the map
                dictionary.Add("string", 0);
                dictionary.Add("integer", 1);
                dictionary.Add("double", 2);
                dictionary.Add("short", 3);
                dictionary.Add("float", 4);
                dictionary.Add("boolean", 5);
                dictionary.Add("byte", 6);
                dictionary.Add("date", 7);
                dictionary.Add("datetime", 8);
                LookupTables.ItemIndexes = dictionary;
            }

            // Type names are lowercased with the provider's Culture, so "Date" and "DATE" both
            // match "date". A null or unknown name falls through to the exception.
            if (typestring != null && LookupTables.ItemIndexes.TryGetValue(typestring.ToLower(Culture), out typeValue))
            {
                switch (typeValue)
                {
                    case 0:
                        return typeof(string);
                    case 1:
                        return typeof(System.Int32);
                    case 2:
                        return typeof(System.Double);
                    case 3:
                        return typeof(short);
                    case 4:
                        return typeof(float);
                    case 5:
                        return typeof(bool);
                    case 6:
                        return typeof(Byte);
                    case 7:
                    // "date" and "datetime" both map to DateTime; any date-only handling relies on
                    // DateFormat.
                    case 8:
                        return typeof(DateTime);
                    default:
                        break;
                }
            }
            
            throw new Exception(GetStringFromTable("InvalidColumnType"));
        }

        // Without an ambient the key itself is the message.
        private string GetStringFromTable(string key)
        {
            return stringAmbient == null ? key : stringAmbient.GetStringFromTable(key);
        }


        #region IEnumerable Members

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            if (nodeList != null)
            {
                foreach (object node in nodeList)
                    yield return node;
            }
            else
            {
                // The walk starts at the first ROW child and yields every following sibling,
                // whatever its name or node type.
                for (XmlNode row = xmlDoc.DocumentElement["ROW"]; row != null; row = row.NextSibling)
                    yield return row;
            }
        }

        #endregion

        #region IIndexableEnumerable Members

        int IIndexableEnumerable.Count
        {
            get
            {
                // The list-based count and the indexer use the same node list that the enumerator
                // uses, so all three agree on which rows exist.
                if(nodeList != null)
                    return nodeList is XmlNodeList xmlNodes ? xmlNodes.Count : ((IList<XPathNavigator>) nodeList).Count;
                int i = 0;
                // Counting walks the same sibling chain as the enumerator, so the count matches
                // the number of rows enumerated. It costs one pass over the rows on every call.
                XmlNode next = this.xmlDoc.DocumentElement["ROW"];
                while (next != null)
                {
                    i++;
                    next = next.NextSibling;
                }
                return i;
            }
        }


        object IIndexableEnumerable.this[int index]
        {
            get 
            {
            // If loaded from node list, return that
            if (nodeList != null)
            {
                return nodeList is XmlNodeList xmlNodes ? xmlNodes[index] : ((IList<XPathNavigator>) nodeList)[index];
            }
            int i = 0;
            // Indexing walks the sibling chain from the start, so each lookup is linear in the
            // index.
            XmlNode next = this.xmlDoc.DocumentElement["ROW"];
            // Return the node at the given index.
            while (next != null)
            {
                if (i == index) 
                    return next;
                i++;
                next = next.NextSibling;
            }
            // A negative index, or one past the last row, returns null rather than throwing.
            return null;
            }
        }

        #endregion
    }
}
