using System.Xml.Linq;
using static SharedCode;

namespace MW_ERP_Integration
{
    /// <summary>
    /// One BOM template the administrator allows, as kept in BomOptions.xml under OkBoms. The short
    /// name picks the host's template file DBWBOM_&lt;ShortName&gt;.TXT; UpdateFlag marks the main
    /// template, whose pushes set the BOM flags on the document and its revision.
    /// </summary>
    internal class BomTemplate
    {
        private const string ElementName = "Bom";
        private const string ShortNameElement = "ShortName";
        private const string UpdateFlagElement = "UpdateFlag";

        internal string ShortName { get; set; } = "";

        internal bool UpdateFlag { get; set; } = false;

        internal BomTemplate(string shortName, bool updateFlag)
        {
            ShortName = shortName;
            UpdateFlag = updateFlag;
        }

        /// <summary>
        /// Reads a template written by ToXmlElement. Unknown child elements are skipped, and a
        /// missing one keeps its default (no name, not the main template).
        /// </summary>
        internal BomTemplate(XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                switch (child.Name.ToString())
                {
                    case ShortNameElement:
                        ShortName = child.Value.Trim();
                        break;
                    case UpdateFlagElement:
                        UpdateFlag = General_Library.StringMeansTrue(child.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// The element BomSettings adds under OkBoms; the flag is written as 0 or 1 like the other
        /// options.
        /// </summary>
        internal XElement ToXmlElement()
        {
            return new XElement(ElementName,
                new XElement(ShortNameElement, ShortName),
                new XElement(UpdateFlagElement, UpdateFlag ? "1" : "0"));
        }
    }
}
