using System;

namespace ELBETO.UniversalProgrammer.Core
{
    /// <summary>
    /// The fields start empty, but the constructor stores its arguments as given, so a null
    /// argument leaves a null field.
    /// </summary>
    internal class StandardKeyFileStruct
    {
        /// <summary>
        /// The descriptoin of the file
        /// </summary>
        public string Description = String.Empty;

        /// <summary>
        /// the XML file content, which is the content of the key file
        /// </summary>
        public string XmlFileContent = String.Empty;

        /// <summary>
        /// The constructor of the class
        /// </summary>
        internal StandardKeyFileStruct(string description, string xmlFileContent)
        {
            Description = description;
            XmlFileContent = xmlFileContent;
        }
    }
}
