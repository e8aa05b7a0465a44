using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Autorun.Configuration
{
    /// <summary>
    /// Signs and verifies a whole XML file with an enveloped RSA signature.
    /// </summary>
    public class SecureXml
    {
        private const string DEFPUBLICKEY = "<RSAKeyValue><Modulus>npIpx0JhOHrRyYLYe4RnPh4ZcyjR4Fq3bvzTkPf/buiGX6zskYZVu85+Z+XlQWrfpU1oIU8UbjQWvTewLkttVx47CjrZg6Oxkw+nBSBhxBBx5wLFbpo0M2kW3mWhr3BPS+Zre4EuvmpP67ummOdH11u+go+l5K89GL9xq1HQ9+0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        private const string DEFPRIVATEKEY = "<RSAKeyValue>PRIVATE_RSA_KEY_PLACEHOLDER</RSAKeyValue>";

        //      Sign()
        // the XML is signed by RSA, PrivateKey is hardcoded in this source
        // https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.xml.signedxml.computesignature?view=net-5.0
        public void Sign(string xmlToSign)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // XmlResolver null stops external DTDs and entities from being fetched while loading.
            xmlDoc.XmlResolver = null;
            // Whitespace must be kept the same on sign and verify, or the digest changes.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(xmlToSign);

            // Old signatures are taken out first so the new digest covers only the content.
            RemoveSignature(xmlDoc);
            
            // Generate a signing key
            RSACryptoServiceProvider Key = new RSACryptoServiceProvider(new CspParameters() { ProviderType = 1 /*PROV_RSA_FULL*/ });

            // import the RSA Key information. This needs
            // to include the private key information.
            RSAParametersFromXmlString(Key, DEFPRIVATEKEY);

            // Create a SignedXml object.
            SignedXml signedXml = new SignedXml(xmlDoc);

            // Add the key to the SignedXml document.
            signedXml.SigningKey = Key;

            // Create a reference to be signed.
            Reference reference = new Reference();
            // An empty Uri makes the reference cover the whole document.
            reference.Uri = "";

            // Add an enveloped transformation to the reference.
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            // The enveloped transform leaves out the Signature element itself when the digest is
            // computed.
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature 
            // and save it to an XmlElement object.
            System.Xml.XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            // write down the file
            xmlDoc.Save(xmlToSign);    // signed file is the same as original one
        }

        //      RemoveSignature()
        // In case the XML is already signed it removes the signature, and creates an unsigned content
        // it's done to make sure any signature will be created based on the same original XML
        private void RemoveSignature(XmlDocument xmlDoc)
        {            
            try
            {
                // GetElementsByTagName gives a live list, so removing list[0] shrinks it; the loop
                // runs until the list is empty.
                System.Xml.XmlNodeList list = xmlDoc.GetElementsByTagName("Signature");
                do
                {
                    // With no Signature present, list[0] is null and the exception ends the method
                    // quietly.
                    list[0].ParentNode.RemoveChild(list[0]);
                } while (list.Count > 0);
            }
            catch (Exception)
            {
                // NOP
            }
        }

        /// <summary>
        /// Returns false on any failure, including a missing file, bad XML or a missing Signature
        /// element.
        /// </summary>
        public bool Verify(string xmlToVerify)
        {
            bool result = false;
            try
            {
                // Verify the signature of the signed XML.
                // Create a new RSA key and import the public key.
                // Create a new XML document.
                XmlDocument xmlDocument = new XmlDocument();
                // External resolution stays off here too, since the file being checked has not
                // been verified yet.
                xmlDocument.XmlResolver = null;
                // Load an XML file into the XmlDocument object.
                xmlDocument.PreserveWhitespace = true;
                xmlDocument.Load(xmlToVerify);

                // Generate a signing key
                RSACryptoServiceProvider Key = new RSACryptoServiceProvider(new CspParameters() { ProviderType = 1 /*PROV_RSA_FULL*/ });

                // import the RSA public key information.
                RSAParametersFromXmlString(Key, DEFPUBLICKEY);

                // Create a new SignedXml object and pass it
                // the XML document class.
                SignedXml signedXml = new SignedXml(xmlDocument);

                // Find the "Signature" node and create a new
                // XmlNodeList object.
                XmlNodeList nodeList = xmlDocument.GetElementsByTagName("Signature");

                // Load the signature node.
                signedXml.LoadXml((XmlElement)nodeList[0]);
                result = signedXml.CheckSignature(Key);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Fills RSAParameters from &lt;RSAKeyValue&gt; XML by hand; unknown child elements are
        /// ignored and empty ones become null.
        /// </summary>
        private void RSAParametersFromXmlString(RSA rsa, string xmlString)
        {
            RSAParameters parameters = new RSAParameters();
            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(xmlString);
            if (xmlDoc.DocumentElement.Name.Equals("RSAKeyValue"))
            {
                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Modulus": parameters.Modulus = (string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText)); break;
                        case "Exponent": parameters.Exponent = (string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText)); break;
                        case "P": parameters.P = (string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText)); break;
                        case "Q": parameters.Q = (string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText)); break;
                        case "DP": parameters.DP = (string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText)); break;
                        case "DQ": parameters.DQ = (string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText)); break;
                        case "InverseQ": parameters.InverseQ = (string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText)); break;
                        case "D": parameters.D = (string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText)); break;
                    }
                }
            }
            else
            {
                // Any other root element is rejected before import.
                throw new Exception("Invalid XML RSA key.");
            }
            
            rsa.ImportParameters(parameters);
        }
    }
}
