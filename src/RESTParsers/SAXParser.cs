/*
 * Turns a single XmlReader pass into start and end element events, matched against registered path
 * handlers. ParseAsync collects each element's name, attributes and text into an ElementInfo, and
 * reports the start of an element only when the next element, its end tag or its empty-tag close
 * arrives, so text read in between is included. SAXPath keeps the stack of open elements, turns a
 * handler on when the first child of an element at its xpath is pushed and off when that element
 * closes, and returns the index of the deepest active handler. SAXParser passes that index to the
 * virtual HandleStartElement and HandleEndElement. Any element named error stops parsing with an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Threading;
using RestExcelAddIn.RESTConn;
using RestExcelAddIn.RESTXsd;
using RestExcelAddIn.Helpers;

namespace RestExcelAddIn.RESTParsers
{
    [Serializable]
    public class SAXParserException : System.SystemException
    {
        public SAXParserException(string message) : base(message)
        {
        }
    }

    public class AttributeInfo
    {
        public string LocalName;
        public string Name;
        public string NamespaceURI;
        public string Value;
        public AttributeInfo(XmlReader reader)
        {
            LocalName = reader.LocalName;
            Name = reader.Name;
            NamespaceURI = reader.NamespaceURI;
            Value = reader.Value;
        }
    }

    /// <summary>
    /// Keyed by attribute local name, so two attributes with the same local name in different
    /// namespaces, e.g. xsi:type and type, make Dictionary.Add throw.
    /// </summary>
    public class Attributes : Dictionary<string, AttributeInfo>
    {
        public Attributes(int capacity) : base(capacity) { }
    }

    /// <summary>
    /// Snapshot of one element. Elements built from an end tag have no attributes and no Value.
    /// </summary>
    public class ElementInfo
    {
        private string localName;
        private string name;
        private string namespaceURI;
        private int attributeCount;
        private Attributes attributes;
        public ElementInfo(XmlReader reader)
        {
            localName = reader.LocalName;
            name = reader.Name;
            namespaceURI = reader.NamespaceURI;
            attributeCount = reader.AttributeCount;
            attributes = new Attributes(attributeCount);
        }
        /// <summary>
        /// Called while the reader is positioned on an attribute; namespace declarations arrive
        /// here as attributes too.
        /// </summary>
        public void AddAttribute(XmlReader reader)
        {
            attributes.Add(reader.LocalName, new AttributeInfo(reader));
        }
        public string GetAttribute(string localName, string defaultValue = null)
        {
            AttributeInfo value;
            if (!attributes.TryGetValue(localName, out value))
            {
                return defaultValue;
            }
            return value.Value;
        }
        public bool TryGetAttribute(string localName, out string value) {
            bool ok = attributes.TryGetValue(localName, out AttributeInfo attr);
            value = ok ? attr.Value : null;
            return ok;
        }
        public string Value { get; set; }
        /// <summary>
        /// Returns and sets the local name; the prefixed name is kept but not exposed.
        /// </summary>
        public string Name { get => localName; set => localName = value; }
        public Attributes Attrs { get => attributes; }
    }

    /// <summary>
    /// Level is the number of '/' in the xpath, e.g. "/PrivateData/Row" gives 2, which is the stack
    /// depth when a child of Row is pushed.
    /// </summary>
    public class PathHandlerStruct
    {
        public int Level;
        public bool isActive;
        public string xpath;
        public StartPathHandler startPathHandler;
        public ElementHandler endPathHandler;
        public PathHandlerStruct(string xpath, StartPathHandler startPathHandler, ElementHandler endPathHandler)
        {
            Level = xpath.Count(c => c == '/');
            isActive = false;
            this.xpath = xpath;                                  // /PrivateData/...
            this.startPathHandler = startPathHandler;
            this.endPathHandler = endPathHandler;
        }
    }

    public class SAXPath
    {
        private Stack<ElementInfo> stack = new Stack<ElementInfo>();
        private List<PathHandlerStruct> pathHandlers = new List<PathHandlerStruct>();

        /// <summary>
        /// The stack enumerates from the top, so each name is prepended, giving a path from the
        /// root, e.g. "/A/B/C".
        /// </summary>
        public string GetPath()
        {
            string path = "";
            foreach (ElementInfo elementInfo in stack)
            {
                path = "/" + elementInfo.Name + path;
            }
            return path;
        }
        /// <summary>
        /// Matching runs before the push, against the parent's path. For xpath "/A/B", the handler
        /// turns on when B's first child is pushed (stack A, B), and isActive keeps further
        /// siblings from turning it on again. A start handler that returns false keeps it off. The
        /// return value is the deepest active handler, with the first handler winning among equal
        /// levels.
        /// </summary>
        public int Push(ElementInfo elementInfo)
        {
            int activePath = -1;
            int activeLevel = 0;
            foreach (PathHandlerStruct pathHandler in pathHandlers)
            {
                if ((pathHandler.Level == stack.Count) && !pathHandler.isActive && String.CompareOrdinal(GetPath(), pathHandler.xpath) == 0)
                {
                    pathHandler.isActive = true;
                    if (pathHandler.startPathHandler != null)
                    {
                        // The start handler receives the open elements, top first, not including
                        // the element being pushed.
                        pathHandler.isActive = pathHandler.startPathHandler(this, stack.ToArray());
                    }
                }
                if (pathHandler.isActive && (activeLevel < pathHandler.Level))
                {
                    activePath = pathHandlers.IndexOf(pathHandler);
                    activeLevel = pathHandler.Level;
                }
            }
            stack.Push(elementInfo);
            return activePath;
        }
        /// <summary>
        /// Matching runs before the pop, so a handler for "/A/B" turns off and gets its end call
        /// when B itself closes. A B with no child elements never turned on, so it gets no end
        /// call.
        /// </summary>
        public int Pop(ElementInfo elementInfo)
        {
            int activePath = -1;
            int activeLevel = 0;
            foreach (PathHandlerStruct pathHandler in pathHandlers)
            {
                if ((pathHandler.Level == stack.Count) && pathHandler.isActive && String.CompareOrdinal(GetPath(), pathHandler.xpath) == 0)
                {
                    pathHandler.isActive = false;
                    if (pathHandler.endPathHandler != null)
                    {
                        pathHandler.endPathHandler(this, elementInfo);
                    }
                }
                if (pathHandler.isActive && (activeLevel < pathHandler.Level))
                {
                    activePath = pathHandlers.IndexOf(pathHandler);
                    activeLevel = pathHandler.Level;
                }
            }
            stack.Pop();
            return activePath;
        }
        /// <summary>
        /// Duplicate xpaths are kept as separate entries; the returned index identifies the handler
        /// in the activePath values.
        /// </summary>
        public int AddPathHandler(string xpath, StartPathHandler startPathHandler = null, ElementHandler endPathHandler = null)
        {
            PathHandlerStruct pathHandler = new PathHandlerStruct(xpath, startPathHandler, endPathHandler);
            pathHandlers.Add(pathHandler);
            return pathHandlers.IndexOf(pathHandler);
        }
        public ElementInfo[] ToArray()
        {
            return stack.ToArray();
        }
        public bool IsActivePath()
        {
            bool isActivePath = false;
            foreach (PathHandlerStruct pathHandler in pathHandlers)
            {
                isActivePath |= pathHandler.isActive;
            }
            return isActivePath;
        }
        /// <summary>
        /// A handler whose xpath has no '/' has Level 0 and is never chosen, because activeLevel
        /// starts at 0 and the comparison is strict.
        /// </summary>
        public int GetActivePath()
        {
            int activePath = -1;
            int activeLevel = 0;
            foreach (PathHandlerStruct pathHandler in pathHandlers)
            {
                if (pathHandler.isActive && (activeLevel < pathHandler.Level))
                {
                    activePath = pathHandlers.IndexOf(pathHandler);
                    activeLevel = pathHandler.Level;
                }
            }
            return activePath;
        }
    }

    public class SAXParser
    {
        protected RestExcelAddIn.RESTConn.HttpWebRequestState requestState;
        protected SAXPath path = new SAXPath();
        protected XmlReader reader;
        protected bool needUpdateXSD;
        private Stream stream;
        /// <summary>
        /// True when no element is waiting for its start event to be reported.
        /// </summary>
        private bool startHandled = true;
        private int activePath = -1;

        protected bool maxRowsReached = false;

        public SAXParser(string xmlString)
        {
            // Async must be true, otherwise XmlReader.ReadAsync throws.
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings() { Async = true };
            reader = XmlReader.Create(new StringReader(xmlString), xmlReaderSettings);
        }
        public SAXParser(Stream stream, bool needDollarSignMask)
        {
            this.stream = stream;
            // The reader is created inside XmlCharTypeCorrector.AddMaskToDollarSign, which
            // receives the needDollarSignMask flag.
            XmlCharTypeCorrector.AddMaskToDollarSign(() =>
            {
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings() { Async = true };
                this.reader = XmlReader.Create(stream, xmlReaderSettings);
            }, needDollarSignMask);
        }

        public SAXParser(Stream stream, HttpWebRequestState requestState, bool needDollarSignMask) : this(stream, needDollarSignMask)
        {
            this.requestState = requestState;
        }

        /// <summary>
        /// Always throws: EDatabaseError when the error's class element says so, otherwise
        /// ERestException, with the message element or the class name as the message.
        /// </summary>
        private void ProcessError(XmlReader reader)
        {
            XDocument xDocError = XDocument.Load(reader);
            XNamespace ns = xDocError.Root.Name.Namespace;
            XElement error = xDocError.Element(ns + "error");
            string errorClass = error?.Element(ns + "class")?.Value;
            string errorMessage = error?.Element(ns + "message")?.Value;
            switch (errorClass ?? "")
            {
                case "EDatabaseError": throw new EDatabaseError(errorMessage ?? "EDatabaseError");
                default: throw new ERestException(errorMessage ?? "ERestException");
            }
        }

        private void PreProcessElement() {
            if ("error".Equals(reader.LocalName)) {
                ProcessError(reader.ReadSubtree());
            }
        }
        /// <summary>
        /// Cancellation and maxRowsReached are checked only after each read, so the node just read
        /// is dropped; the method then closes the reader and returns maxRowsReached instead of
        /// throwing.
        /// </summary>
        protected async Task<bool> ParseAsync(CancellationToken ct)
        {
            ElementInfo elementInfo = null;
            startHandled = true;
            activePath = -1;

            while (await reader.ReadAsync() && !ct.IsCancellationRequested && !this.maxRowsReached)
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            PreProcessElement();
                            // The previous element had no text-ending event yet, so its start is
                            // reported now, before its child starts.
                            if (!startHandled) await DoStartElement(elementInfo);
                            elementInfo = new ElementInfo(reader);
                            startHandled = false;
                            while (reader.MoveToNextAttribute()) elementInfo.AddAttribute(reader);

                            // Moves back from the last attribute, because IsEmptyElement is only
                            // valid on the element node.
                            reader.MoveToElement();
                            // An empty element gets its start and end at once, with its
                            // attributes; DoStartElement sets startHandled so nothing is left
                            // pending.
                            if (reader.IsEmptyElement)
                            {
                                await DoStartElement(elementInfo);
                                DoEndElement(elementInfo);
                            }
                        }
                        break;
                    case XmlNodeType.Text:
                        // Only the last text node seen is kept.
                        elementInfo.Value = reader.Value;
                        break;
                    case XmlNodeType.EndElement:
                        {
                            // An element that contained only text gets its start reported here,
                            // with Value set.
                            if (!startHandled) await DoStartElement(elementInfo);
                            elementInfo = new ElementInfo(reader);
                            DoEndElement(elementInfo);
                            elementInfo = null;
                            startHandled = true;
                        }
                        break;
                    default:
                        break;
                }
            reader.Close();
            return maxRowsReached;
        }

        private async Task DoStartElement(ElementInfo elementInfo)
        {
            activePath = path.Push(elementInfo);
            if (activePath != -1) HandleStartElement(elementInfo, activePath);
            startHandled = true;

            // A subclass sets needUpdateXSD to run UpdateXSDAsync once after the next start event;
            // requestState must be set by then, because progress is reported through it.
            if (needUpdateXSD)
            {
                await UpdateXSDAsync(elementInfo, activePath);
                needUpdateXSD = false;
                requestState.progressEvent?.Invoke(ProgressState.Query, requestState); // display updated progress status
            }
        }
        /// <summary>
        /// activePath after the pop points to the deepest handler still active once this element
        /// has closed.
        /// </summary>
        private void DoEndElement(ElementInfo elementInfo)
        {
            activePath = path.Pop(elementInfo);
            if (activePath != -1) HandleEndElement(elementInfo, activePath);
        }

        /// <summary>
        /// Overridden by subclasses and called only when some handler is active.
        /// </summary>
        protected virtual void HandleStartElement(ElementInfo elementInfo, int activePath) { }
        protected virtual void HandleEndElement(ElementInfo elementInfo, int activePath) { }
        protected virtual async Task UpdateXSDAsync(ElementInfo elementInfo, int activePath) { }
    }
}
