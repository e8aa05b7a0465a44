/*
 * Loads an XML configuration file at construction and answers attribute lookups against the parsed
 * document. Only a missing file in the constructor reaches the caller. Every other failure is
 * logged and turned into a default: an empty string, false, or a list holding whatever was read
 * before the error. FillComponents walks the children of the Components element and builds one
 * Component per element from its attributes, using the single-node lookups and XmlDataLine. It
 * returns the components grouped as prerequisites, then main components, then hotfixes.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using Autorun.Tool;
using Autorun.Tool.Logging;

namespace Autorun.Configuration
{
    class XmlConfigReader
    {
        /// <summary>
        /// Set only after Load succeeds, so an empty XmlFile shows that no configuration was
        /// loaded.
        /// </summary>
        private string xmlFile = "";
        /// <summary>
        /// Created before Load is called, so a failed load leaves an empty document here. Lookups
        /// then meet a null DocumentElement, throw inside their own try blocks, and return their
        /// defaults.
        /// </summary>
        private XmlDocument xmldoc;

        public string XmlFile
        {
            get
            {
                return xmlFile;
            }
        }

        public XmlConfigReader()
        {
            Log.WriteInfo("XmlConfigReader initialization start.");

            try
            {
                // config file name is the same as our EXE name, placed in the directory of our EXE
                string configBaseFileName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
                // The config shares the executable's base name and folder; for example, Setup.exe
                // gives Setup.xml beside it.
                string configFullFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), String.Format("{0}.xml", configBaseFileName));
                Log.WriteInfo("Config file name: '{0}'", configFullFileName);

                xmldoc = new XmlDocument();
                // With no resolver, loading does not fetch external resources such as a DTD or
                // external entities.
                xmldoc.XmlResolver = null;
                xmldoc.Load(configFullFileName);
                xmlFile = configFullFileName;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);

                // critical error - config file is not found
                if (ex.GetType() == typeof(System.IO.FileNotFoundException))
                {
                    throw ex;
                }
            }

            Log.WriteInfo("XmlConfigReader initialization end");
        }

        //      GetBoolData()
        // read the data from XML config file
        public bool GetBoolData(string node, string value)
        {
            // Case-insensitive, and only the text "true" yields true. A missing attribute, "yes"
            // or "1" all give false, because they do not equal "true" or arrive as "" from
            // GetTextData.
            if (GetTextData(node, value).ToLower() == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as above, but read from a node the caller already holds instead of an XPath.
        /// </summary>
        public bool GetBoolData(ref XmlNode node, string value)
        {
            if (GetTextData(ref node, value).ToLower() == "true")
            {
                return true;
            }
            return false;
        }

        //      GetTextData()
        // read the data from XML config file
        public string GetTextData(string node, string value)
        {
            Log.WriteInfo("XmlConfigReader.GetTextData (1) start.");
            string retVal = "";
            try
            {
                Log.WriteInfo("node='{0}' value='{1}'", node, value);
                // The node path is evaluated as XPath from the document element. A missing node or
                // a missing attribute causes a NullReferenceException, which the catch turns into
                // "".
                retVal = xmldoc.DocumentElement.SelectSingleNode(node).Attributes[value].Value;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message);
                retVal = "";
            }
            Log.WriteInfo("XmlConfigReader.GetTextData end: '{0}'.", retVal);
            return retVal;
        }

        public string GetTextData(ref XmlNode node, string value)
        {
            Log.WriteInfo("XmlConfigReader.GetTextData (2) start.");
            string retVal = "";
            try
            {
                Log.WriteInfo("node='{0}' value='{1}'", node.Name, value);
                // A null node, a comment or text node (which has no attributes), or an absent
                // attribute all end in the catch and return "".
                retVal = node.Attributes[value].Value;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message);
                retVal = "";
            }
            Log.WriteInfo("XmlConfigReader.GetTextData end: '{0}'.", retVal);
            return retVal;
        }

        //      GetTextDataCondition()
        // read the data from XML config file checking if conditionXXXX is fulfilled
        public string GetTextDataCondition(string parentNode, string value, string conditionValue, string conditionData)
        {
            Log.WriteInfo("XmlConfigReader.GetTextDataCondition start.");
            List<string> retVal = new List<string>();
            try
            {
                // enumerate all subnodes
                foreach (XmlNode node in xmldoc.DocumentElement.SelectSingleNode(parentNode).ChildNodes)
                {
                    // Returns the first child whose condition attribute matches exactly
                    // (case-sensitive); a child without that attribute, such as a comment, is
                    // passed over.
                    if (node.Attributes?[conditionValue]?.Value == conditionData)
                    {
                        // For example, with conditionValue "Lang" and conditionData "en", the
                        // value attribute of the first child carrying Lang="en" is returned. If
                        // that child lacks the value attribute, the method falls through to the
                        // catch and returns "".
                        Log.WriteInfo("XmlConfigReader.GetTextDataCondition return='{0}'.", node.Attributes[value].Value);
                        return node.Attributes[value].Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message);
            }
            Log.WriteInfo("XmlConfigReader.GetTextDataCondition end.");
            return "";
        }

        //      GetSubNodesData()
        // read the data from XML config file returning the array of list
        public List<string[]> GetSubNodesData(string parentNode, string value1, string value2)
        {
            Log.WriteInfo("XmlConfigReader.GetSubNodesData start.");
            List<string[]> retVal = new List<string[]>();
            try
            {
                Log.WriteInfo("The required attribures are '{0}' and '{1}'", value1, value2);

                // enumerate all prerequisites from XML; only elements, so a comment is passed over
                foreach (XmlNode node in xmldoc.DocumentElement.SelectSingleNode(parentNode).SelectNodes("*"))
                {
                    string[] splitData = new string[2];
                    splitData[0] = node.Attributes[value1].Value;
                    splitData[1] = node.Attributes[value2].Value;
                    retVal.Add(splitData);
                    Log.WriteInfo("XmlConfigReader.GetSubNodesData added '{0}', '{1}'.", splitData[0], splitData[1]);
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message);
            }
            Log.WriteInfo("XmlConfigReader.GetSubNodesData end.");
            return retVal;
        }

        //      CheckSubNodesData()
        // compare data from XML with prerequisites list
        public bool CheckSubNodesData(string parentNode, string value1, string data1, string value2, string data2)
        {
            Log.WriteInfo("XmlConfigReader.CheckSubNodesData start.");
            bool retVal = false;
            try
            {
                Log.WriteInfo("We check this:");
                Log.WriteInfo("  Is '{0}'=='{1}'", value1, data1);
                Log.WriteInfo("  Is '{0}'=='{1}'", value2, data2);
                // check if any subnode fulfills both values
                foreach (XmlNode node in xmldoc.DocumentElement.SelectSingleNode(parentNode).ChildNodes)
                {
                    // A child that lacks one of the attributes, such as a comment, does not match.
                    if (node.Attributes?[value1]?.Value.ToLower() == data1.ToLower() &&
                        node.Attributes?[value2]?.Value.ToLower() == data2.ToLower())
                    {
                        // Once set, this is never cleared, so one matching child is enough even
                        // though the loop scans the rest.
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message);
                retVal = false;
            }
            Log.WriteInfo("XmlConfigReader.CheckSubNodesData end. Result='{0}'", retVal);
            return retVal;
        }

        //      FillComponents()
        // based on components list from XML config file all the Components will be created
        public Components FillComponents()
        {
            Log.WriteInfo("XmlConfigReader.FillComponents start.");

            Components retVal = new Components();
            List<Component> ListPrereq = new List<Component>();
            List<Component> ListMain = new List<Component>();
            List<Component> ListHotfix = new List<Component>();
            try
            {
                // enumerate all Components from XML
                XmlNode CompNode = xmldoc.DocumentElement.SelectSingleNode("/Configuration/Components");
                // ChildNodes includes comments and text nodes. They have no Type attribute, so
                // they are skipped by the default case below.
                for (int i = 0; i != CompNode.ChildNodes.Count; i++)
                {
                    XmlNode node = CompNode.ChildNodes[i];

                    Component currentComponent = new Component();

                    // read general data for all type of Components
                    switch (GetTextData(ref node, "Type").ToLower())
                    {
                        case "prerequisite":
                            currentComponent.Type = Component.Types.Prereq;
                            break;
                        case "hotfix":
                            currentComponent.Type = Component.Types.Hotfix;
                            break;
                        case "main":
                            currentComponent.Type = Component.Types.Main;
                            break;
                        default:
                            // corrupted data, the component type is unknown
                            continue;
                    }

                    currentComponent.Source = GetTextData(ref node, "Source");

                    // A missing or unrecognised WaitForExit value falls to YesIgnoreExitCode.
                    switch (GetTextData(ref node, "WaitForExit").ToLower())
                    {
                        case "no":
                            currentComponent.WaitForExit = Component.WaitForExitModes.No;
                            break;
                        case "yescheckexitcode":
                            currentComponent.WaitForExit = Component.WaitForExitModes.YesCheckExitCode;
                            break;
                        case "yesignoreexitcode":
                        default:
                            currentComponent.WaitForExit = Component.WaitForExitModes.YesIgnoreExitCode;
                            break;
                    }

                    // Each flag is true only when its attribute reads "true" in any case; when
                    // absent, it is false.
                    currentComponent.ForceRunAsAdmin = GetBoolData(ref node, "ForceRunAsAdmin");
                    currentComponent.ShowProgressWindow = GetBoolData(ref node, "ShowProgressWindow");
                    currentComponent.CustomKitExtension = GetBoolData(ref node, "CKExtension");

                    currentComponent.DisplayName = GetTextData(ref node, "DisplayName");
                    currentComponent.Description = GetTextData(ref node, "Description");

                    currentComponent.CommandLine = GetTextData(ref node, "CommandLine");
                    currentComponent.CommandLineSilent = GetTextData(ref node, "CommandLineSilent");
                    currentComponent.MinSystemSupport = GetTextData(ref node, "MinSystemSupport");

                    // Any value other than x86 or x64, including a missing attribute, means Both.
                    switch (GetTextData(ref node, "SystemArchitecture").ToLower())
                    {
                        case "x86":
                            currentComponent.SystemArchitecture = Component.Architecture.X86;
                            break;
                        case "x64":
                            currentComponent.SystemArchitecture = Component.Architecture.X64;
                            break;
                        default:
                            currentComponent.SystemArchitecture = Component.Architecture.Both;
                            break;
                    }

                    // The attribute holds pipe-separated cells: key, name, comparison, value. For
                    // example, "K|N|greater-than|5" becomes K, N, ">" and "5". Missing cells read
                    // as "".
                    XmlDataLine cells = new XmlDataLine(GetTextData(ref node, "ExistsRegx86"));
                    currentComponent.ExistsRegKeyx86 = cells.GetInfo(0);
                    currentComponent.ExistsRegNamex86 = cells.GetInfo(1);
                    currentComponent.ExistsRegCompareLogicx86 = cells.GetInfo(2);
                    currentComponent.ExistsRegValuex86 = cells.GetInfo(3);

                    cells = new XmlDataLine(GetTextData(ref node, "ExistsRegx64"));
                    currentComponent.ExistsRegKeyx64 = cells.GetInfo(0);
                    currentComponent.ExistsRegNamex64 = cells.GetInfo(1);
                    currentComponent.ExistsRegCompareLogicx64 = cells.GetInfo(2);
                    currentComponent.ExistsRegValuex64 = cells.GetInfo(3);

                    // Three cells here (path, value, app); fewer cells leave the later fields as
                    // "".
                    cells = new XmlDataLine(GetTextData(ref node, "LaunchAtTheEndReg"));
                    currentComponent.LaunchAtTheEndRegPath = cells.GetInfo(0);
                    currentComponent.LaunchAtTheEndRegValue = cells.GetInfo(1);
                    currentComponent.LaunchAtTheEndRegApp = cells.GetInfo(2);

                    // Components are sorted into per-type lists, so the file's order is kept only
                    // within each type.
                    switch (currentComponent.Type)
                    {
                        case Component.Types.Prereq:
                            ListPrereq.Add(currentComponent);
                            Log.WriteInfo("Prerequisite was found. '{0}'", currentComponent.ToLog());
                            break;
                        case Component.Types.Main:
                            ListMain.Add(currentComponent);
                            Log.WriteInfo("Main component was found. '{0}'", currentComponent.ToLog());
                            break;
                        case Component.Types.Hotfix:
                            ListHotfix.Add(currentComponent);
                            Log.WriteInfo("Hotfix was found. '{0}'", currentComponent.ToLog());
                            break;
                        default:
                            Log.WriteInfo("Unknown component was found. It was skipped.");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message);
            }

            // Output order is always prerequisites, then main, then hotfixes, whatever order they
            // have in the file.
            retVal.AddRange(ListPrereq);
            retVal.AddRange(ListMain);
            retVal.AddRange(ListHotfix);

            Log.WriteInfo("XmlConfigReader.FillComponents end.");

            return retVal;
        }
    }
}
