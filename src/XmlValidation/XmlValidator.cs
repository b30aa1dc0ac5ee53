/*
 * Validates an XML stream against an XSD schema embedded in this assembly and throws
 * XmlSchemaValidationException at the first schema error. If no resource matches the name, the
 * method returns without reading the stream, and the caller gets no signal that nothing was
 * checked.
 */
using System.Reflection;
using System.IO;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Linq;

namespace WELSAREX.Web.SelfHosted.XmlValidation
{
	public class XmlValidator
    {
        /// <summary>
        /// The name selects the embedded resource
        /// "WELSAREX.Web.SelfHosted.XmlValidation.xsd.{name}.xsd".
        /// </summary>
        public void Validate(Stream xmlStream, string name)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string path = string.Concat("WELSAREX.Web.SelfHosted.XmlValidation.xsd.", name, ".xsd");
            using (Stream schemaStream = asm.GetManifestResourceStream(path))
            {
                if (schemaStream != null)
                {
                    using (StreamReader schemaStreamReader = new StreamReader(schemaStream))
                    {
                        // With a null handler, errors while parsing the schema throw instead of
                        // being reported.
                        XmlSchema schema = XmlSchema.Read(schemaStreamReader, null);
                        XmlSchemaSet schemaSet = new XmlSchemaSet();
                        schemaSet.Add(schema);

                        // Loads the whole document into memory, starting from the stream's current
                        // position.
                        XDocument xDocument = XDocument.Load(xmlStream);
                        xDocument.Validate(schemaSet, (o, e) =>
                        {
                            // Warnings are ignored, and throwing here ends validation at the first
                            // error; the final true argument attaches schema information to the
                            // validated nodes.
                            if (e.Severity == XmlSeverityType.Error)
                                throw new XmlSchemaValidationException(e.Message, e.Exception);
                        }, true);
                    }
                }
            }
        }
    }
}
