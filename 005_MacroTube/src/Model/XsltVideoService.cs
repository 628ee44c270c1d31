/*
 * Implements a video service whose behaviour is read from an XML definition file. Initialize loads
 * that file, copies its root attributes into the base service's settings and builds the category
 * and sort-order lists. It also compiles each named XSLT transform into the Transforms dictionary
 * and compiles any embedded C# provider classes, then may queue an update check. Later,
 * GetCategoryResults and Search use the loaded definition to fill a URL template, download the
 * feed it names, and run it through the matching transform to produce the result document.
 * Initialize therefore has to run before any results are requested.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;

using System.Text.RegularExpressions;

using Dalrania;
using Dalrania.MediaCenter.UI;
using Microsoft.CSharp;

namespace MacroTube.Model
{
    public class XsltVideoService : VideoService
    {
        /// <summary>
        /// Path the definition is loaded from; CheckForUpdate saves newer versions back to it, and
        /// its file name becomes the service ID.
        /// </summary>
        private readonly string _definitionUrl;
        /// <summary>
        /// Created empty here and filled only by Initialize; every lookup in GetCategoryResults
        /// queries it.
        /// </summary>
        private readonly XmlDocument Definition;
        /// <summary>
        /// Compiled stylesheets keyed by each Transform element's Name attribute; the Transform,
        /// SearchTransform and DefaultCategoryTransform attributes in the definition refer to these
        /// names.
        /// </summary>
        private readonly Dictionary<string, XslCompiledTransform> Transforms = new Dictionary<string, XslCompiledTransform>();

        public XsltVideoService(string definitionUrl)
        {
            this._definitionUrl = definitionUrl;
            Definition = new XmlDocument();
        }

        public string DefinitionUrl
        {
            get { return _definitionUrl; }
        }        

        /// <summary>
        /// Runs on a worker thread queued by Initialize. Downloads the definition at UpdateUrl and
        /// overwrites the local definition file when its root Version attribute is higher than the
        /// loaded one; online 1.2 against local 1.1.5 compares minor 2 &gt; 1 and saves. The
        /// in-memory Definition is not reloaded here, and any failure is only logged.
        /// </summary>
        private void CheckForUpdate()
        {
            try
            {
                XmlDocument online = new XmlDocument();
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.ProhibitDtd = false;
                // With a null resolver, DTDs are parsed but external DTD files and entities they
                // reference are not downloaded.
                readerSettings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(this.UpdateUrl.ToString(), readerSettings))
                {
                    online.Load(reader);
                }

                if (online.DocumentElement.HasAttribute("Version"))
                {
                    Version onlineVersion = new Version(online.DocumentElement.Attributes["Version"].Value);
                    
                    if (onlineVersion > this.Version)
                    {
                        // Update definition
                        online.Save(this.DefinitionUrl);

                        // Record for debug
                        Debug("-- UPDATED PROVIDER: {0} to version {1} --", Name, onlineVersion);                                                                        
                    }
                }
            }
            catch (Exception e)
            {
                Debug(String.Format("** ERROR UPDATING PROVIDER: {0} @ {1}", Name, UpdateUrl), e);
            }
        }
        
        /// <summary>
        /// Builds one page of results: it chooses a URL template, fills in its placeholders,
        /// downloads the XML it points to, and applies the matching named transform. Any failure
        /// along the way, such as an unreachable URL, malformed XML or a transform name absent from
        /// Transforms, is logged and the empty document is returned instead.
        /// </summary>
        protected override XmlDocument GetCategoryResults(VideoServiceCategory category, VideoServiceSortOrder sortOrder, int page, int offset, int count)
        {
            XmlDocument results = new XmlDocument();

            try
            {
                // Get raw list results
                XmlDocument doc = new XmlDocument();

                // Determine list url
                XmlAttribute urlSource;

                // Searches use the root SearchUrl attribute; categories use their own Url
                // attribute and fall back to the root DefaultCategoryUrl when it is absent.
                if (category.IsSearch)
                {
                    urlSource = Definition.SelectSingleNode("VideoService").Attributes["SearchUrl"];
                }
                else
                {
                    urlSource = Definition.SelectSingleNode(String.Format("VideoService/Categories/Category[@ID='{0}']", category.ID)).Attributes["Url"];

                    if (urlSource == null)
                    {
                        // Get default category url
                        urlSource = Definition.SelectSingleNode("VideoService").Attributes["DefaultCategoryUrl"];
                    }   
                }

                // Determine substitions
                string listUrl = Substitutions.Replace(urlSource.Value,
                    delegate(Match match)
                    {
                        // Placeholders match regardless of case, so {Page} and {page} both land
                        // here after ToLower. Offsets and pages are shifted by the definition's
                        // FirstOffset and FirstPage: with FirstPage 1, page 0 becomes "1", and
                        // with FirstOffset 1, offset 20 becomes "21". Every value is URI-escaped.
                        switch (match.Value.ToLower())
                        {
                            case "{sortorder}": return Uri.EscapeDataString(sortOrder.ID);
                            case "{offset}": return Uri.EscapeDataString((offset + FirstOffset).ToString());
                            case "{count}": return Uri.EscapeDataString(count.ToString());
                            case "{page}": return Uri.EscapeDataString((page + FirstPage).ToString());
                            case "{category.id}": return Uri.EscapeDataString(category.ID);
                            // For a search, the category ID carries the query text; for any other
                            // category this placeholder is blanked out.
                            case "{searchterm}": return category.IsSearch ? Uri.EscapeDataString(category.ID) : "";
                            default: return match.Value;
                        }
                    });

                Debug("List Url: {0}", listUrl);
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.ProhibitDtd = false;
                readerSettings.XmlResolver = null;
                // The filled URL is read directly as XML, with the same DTD settings as
                // CheckForUpdate.
                using (XmlReader reader = XmlReader.Create(listUrl, readerSettings))
                {
                    doc.Load(reader);
                }
                    
                XmlAttribute transformSource;

                // The transform name is chosen the same way as the URL: SearchTransform for
                // searches, otherwise the category's Transform, otherwise
                // DefaultCategoryTransform.
                if (category.IsSearch)
                {
                    transformSource = Definition.SelectSingleNode("VideoService").Attributes["SearchTransform"];
                }
                else
                {
                    transformSource = Definition.SelectSingleNode(String.Format("VideoService/Categories/Category[@ID='{0}']", category.ID)).Attributes["Transform"];

                    if (transformSource == null)
                    {
                        // Get default category transform
                        transformSource = Definition.SelectSingleNode("VideoService").Attributes["DefaultCategoryTransform"];
                    }
                }

                XslCompiledTransform transform = Transforms[transformSource.Value];

                // Transform results
                using (Stream outStream = new MemoryStream())
                using (XmlTextWriter writer = new XmlTextWriter(outStream, Encoding.UTF8))
                {
                    transform.Transform(doc, writer);
                    // Rewinds the buffer the transform wrote into; otherwise Load would start
                    // reading at its end.
                    outStream.Seek(0, SeekOrigin.Begin);
                    results.Load(outStream);
                }
            }
            catch (Exception e)
            {
                Log.Emit("Error getting results", e);
            }
            return results;
        }

        /// <summary>
        /// Wraps the query in a category built with a true flag and reuses the category path, whose
        /// search branch takes the URL and transform from the definition's root.
        /// </summary>
        protected override XmlDocument GetSearchResults(string query, VideoServiceSortOrder sortOrder, int page, int offset, int count)
        {
            return GetCategoryResults(new VideoServiceCategory(query, query, true), sortOrder, page, offset, count);
        }

        /// <summary>
        /// Uses the first sort order flagged IsSearchSortOrder, or DefaultSortOrder when none is
        /// flagged. The returned list calls back into GetSearchResults with the captured query and
        /// sort order each time it needs a page.
        /// </summary>
        public override VideoList Search(string query)
        {
            VideoServiceSortOrder sortOrder = DefaultSortOrder;
            foreach (VideoServiceSortOrder candidate in SortOrders)
            {
                if (candidate.IsSearchSortOrder)
                {
                    sortOrder = candidate;
                    break;
                }
            }
            return new VideoList(this, (page, offset, count) => GetSearchResults(query, sortOrder, page, offset, count), 20);
        }

        /// <summary>
        /// Root attributes are optional except Name, which is read without a check. Categories,
        /// sort orders and transforms are parsed with no error handling, so a malformed entry
        /// throws out of Initialize. Each embedded provider is guarded on its own, so one failing
        /// compile does not stop the rest.
        /// </summary>
        protected internal override void Initialize()
        {
            // Load Definition
            Definition.Load(DefinitionUrl);

            // The ID is the definition's file name without its extension; Providers\Sample.xml
            // gives Sample.
            SetID(Path.GetFileNameWithoutExtension(DefinitionUrl));

            // Check for enabled flag
            if (Definition.DocumentElement.HasAttribute("Enabled"))
            {
                // Boolean.Parse accepts True or False in any letter case; any other text throws.
                SetEnabled(Boolean.Parse(Definition.DocumentElement.Attributes["Enabled"].Value));
            }

            // Check for optional properties
            if (Definition.DocumentElement.HasAttribute("Description"))
            {
                Description = Definition.DocumentElement.Attributes["Description"].Value;
            }

            // Read offset mode
            if (Definition.DocumentElement.HasAttribute("FirstOffset"))
            {
                FirstOffset = Int32.Parse(Definition.DocumentElement.Attributes["FirstOffset"].Value);
            }

            // Read paging mode
            if (Definition.DocumentElement.HasAttribute("FirstPage"))
            {
                FirstPage = Int32.Parse(Definition.DocumentElement.Attributes["FirstPage"].Value);
            }

            // Read Image
            if (Definition.DocumentElement.HasAttribute("Image"))
            {
                SetImageUrl(Model.GetDevelopmentUrl(Definition.DocumentElement.Attributes["Image"].Value));
            }

            // Read Multipage
            if (Definition.DocumentElement.HasAttribute("IsMultipage"))
            {
                IsMultiPage = Boolean.Parse(Definition.DocumentElement.Attributes["IsMultipage"].Value);
            }

            // Read Name
            SetName(Definition.DocumentElement.Attributes["Name"].Value);

            // Check for search url
            if (Definition.DocumentElement.HasAttribute("SearchUrl"))
            {
                // Searchable only when SearchUrl is present and non-empty; without the attribute,
                // the base value is left as it is.
                IsSearchable = !String.IsNullOrEmpty(Definition.DocumentElement.Attributes["SearchUrl"].Value);
            }

            // Read Update Url
            if (Definition.DocumentElement.HasAttribute("UpdateUrl"))
            {
                SetUpdateUrl(new Uri(Model.GetDevelopmentUrl(Definition.DocumentElement.Attributes["UpdateUrl"].Value)));
            }

            // Read Version
            if (Definition.DocumentElement.HasAttribute("Version"))
            {
                SetVersion(new Version(Definition.DocumentElement.Attributes["Version"].Value));
            }
                        
            // Read Categories
            if (Definition.DocumentElement["Categories"] != null)
            {
                // Only Category elements are taken, and comments, whitespace and other elements
                // are skipped; the same filter applies to sort orders, transforms and providers
                // below.
                foreach (XmlNode node in Definition.DocumentElement["Categories"].ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name == "Category")
                    {
                        XmlElement element = node as XmlElement;

                        VideoServiceCategory category = new VideoServiceCategory(element.Attributes["ID"].Value, element.Attributes["Name"].Value);
                        this.Categories.Add(category);
                    }
                }
            }

            // Read Sort Orders
            if (Definition.DocumentElement["SortOrders"] != null)
            {
                foreach (XmlNode node in Definition.DocumentElement["SortOrders"].ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name == "SortOrder")
                    {
                        XmlElement element = node as XmlElement;

                        // Both flags default to false when their attribute is missing; Search
                        // relies on IsSearchSortOrder to pick its order.
                        VideoServiceSortOrder sortOrder = new VideoServiceSortOrder(
                            element.Attributes["ID"].Value,
                            element.Attributes["Name"].Value,
                            element.HasAttribute("IsDefaultSortOrder") ? Boolean.Parse(element.Attributes["IsDefaultSortOrder"].Value) : false,
                            element.HasAttribute("IsSearchSortOrder") ? Boolean.Parse(element.Attributes["IsSearchSortOrder"].Value) : false
                        );

                        this.SortOrders.Add(sortOrder);
                    }
                }
            }

            // Load Transforms
            if (Definition.DocumentElement["Transforms"] != null)
            {
                foreach (XmlNode node in Definition.DocumentElement["Transforms"].ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name == "Transform")
                    {
                        XmlElement element = node as XmlElement;

                        // Load transform
                        XslCompiledTransform transform = new XslCompiledTransform();
                        // The two true arguments enable the XSLT document() function and embedded
                        // script blocks in the stylesheet.
                        XsltSettings settings = new XsltSettings(true, true);
                        // The stylesheet is the Transform element's first child node; a later
                        // Transform with the same Name replaces an earlier one in the dictionary.
                        transform.Load(element.FirstChild, settings, null);

                        // Store transform by name in dictionary for lookup in getresults
                        Transforms[element.Attributes["Name"].Value] = transform;
                    }
                }
            }
                       
            // Compile provider code
            if (Definition.DocumentElement["VideoProviders"] != null)
            {
                foreach (XmlNode node in Definition.DocumentElement["VideoProviders"].ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name == "VideoProvider")
                    {
                        try
                        {
                            // Retrieve Code as source
                            String source = (node as XmlElement).InnerText;

                            // Compile
                            CSharpCodeProvider codeProvider = new CSharpCodeProvider();
                            ICodeCompiler compiler = codeProvider.CreateCompiler();
                            CompilerParameters compilerParams = new CompilerParameters();
                            // Compiled with DEBUG and TRACE defined, against the listed framework
                            // assemblies and this application's own assembly, so the provider code
                            // can reference types from it.
                            compilerParams.CompilerOptions += " /define:DEBUG;TRACE";
                            compilerParams.ReferencedAssemblies.Add("System.dll");
                            compilerParams.ReferencedAssemblies.Add("System.Web.dll");
                            compilerParams.ReferencedAssemblies.Add("Microsoft.JScript.dll");
                            compilerParams.ReferencedAssemblies.Add("Microsoft.Vsa.dll");
                            compilerParams.ReferencedAssemblies.Add(System.Reflection.Assembly.GetExecutingAssembly().Location);

                            // The assembly is built in memory and is not written to disk.
                            compilerParams.GenerateInMemory = true;
                            CompilerResults compilerResults = compiler.CompileAssemblyFromSource(compilerParams, source);

                            // Add new instance to provider repository
                            if (compilerResults.Errors.HasErrors)
                            {
                                // All compiler errors are joined into one logged message: "2
                                // Errors:" followed by one line per error with its line number and
                                // text.
                                string error = compilerResults.Errors.Count.ToString() + " Errors:";
                                for (int x = 0; x < compilerResults.Errors.Count; x++)
                                {
                                    error = error + "\r\nLine: " + compilerResults.Errors[x].Line.ToString() + " - " + compilerResults.Errors[x].ErrorText;
                                }
                                Debug("ERROR COMPILING PROVIDER: {0}", error);
                            }
                            else
                            {
                                // The element's class attribute names the type to instantiate from
                                // the compiled assembly; the instance is cast to VideoProvider and
                                // registered through the static VideoService.AddProvider.
                                VideoService.AddProvider((VideoProvider)compilerResults.CompiledAssembly.CreateInstance(node.Attributes["class"].Value));
                                Debug("-- LOADED PROVIDER: {0} --", node.Attributes["class"].Value);
                            }
                        }
                        catch (Exception e)
                        {
                            Debug("Error Loading Provider", e);
                        }
                    }
                }
            }

            Debug("-- INITIALIZED SERVICE: {0} ({1}) --", Name, Version);

            // The update check is queued on a worker thread, and only for enabled services with an
            // UpdateUrl, so Initialize does not wait on the network.
            if (this.Enabled && this.UpdateUrl != null)
            {
                Experience.ExecuteOnWorkerThread(new EmptyDelegate(CheckForUpdate));
            }

            // Called last, once all definition data is in place.
            base.Initialize();
        }

        
        /// <summary>
        /// Recognises the six placeholders allowed in URL templates in any letter case, such as
        /// {Page} or {CATEGORY.ID}.
        /// </summary>
        private static readonly Regex Substitutions = new Regex(
            @"\{(SortOrder|Offset|Count|Page|Category\.ID|SearchTerm)\}",
            RegexOptions.Compiled | RegexOptions.IgnoreCase
        );
        
    }
}
