// Stands in for the XAML/HTML converter of the WpfRichText.Ex library (namespace
// WpfRichText.Ex.XamlToHtmlParser: HtmlFromXamlConverter, HtmlToXamlConverter), which no package
// registry here serves. CommonController.ConvertXamlToHtml / ConvertHtmlToXaml use it for the
// rich-text fields: FlowDocument XAML (Section, Paragraph, Run, Span, Bold, Italic, Underline,
// LineBreak, Hyperlink, List/ListItem, Table/TableRowGroup/TableRow/TableCell with FontWeight,
// FontStyle, TextDecorations, FontSize, FontFamily, Foreground, Background, TextAlignment) to HTML
// and back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace WpfRichText.Ex.XamlToHtmlParser
{
    public class HtmlFromXamlConverter
    {
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// The HTML of a FlowDocument (or Section/Paragraph) XAML string: &lt;html&gt;&lt;body&gt;...&lt;/body&gt;&lt;/html&gt;.
        /// Text that is not XAML comes back as one encoded paragraph.
        /// </summary>
        public string ConvertXamlToHtml(string xamlString)
        {
            if (string.IsNullOrWhiteSpace(xamlString))
            {
                return string.Empty;
            }

            XElement root;
            try
            {
                root = XElement.Parse(xamlString, LoadOptions.PreserveWhitespace);
            }
            catch (XmlException)
            {
                try
                {
                    root = XElement.Parse("<Section xmlns=\"" + Presentation.NamespaceName + "\">" + xamlString + "</Section>", LoadOptions.PreserveWhitespace);
                }
                catch (XmlException)
                {
                    return "<html><body><p>" + WebUtility.HtmlEncode(xamlString) + "</p></body></html>";
                }
            }

            StringBuilder html = new StringBuilder("<html><body>");
            WriteElement(root, html);
            html.Append("</body></html>");
            return html.ToString();
        }

        private static void WriteElement(XElement element, StringBuilder html)
        {
            string name = element.Name.LocalName;
            if (name.Contains("."))
            {
                // Property elements such as Paragraph.Foreground or Table.Columns hold no text.
                return;
            }

            string tag;
            string extraAttributes = string.Empty;
            switch (name)
            {
                case "FlowDocument":
                case "Section":
                    tag = name == "Section" ? "div" : null;
                    break;
                case "Paragraph":
                    tag = "p";
                    break;
                case "Run":
                case "Span":
                    tag = "span";
                    break;
                case "Bold":
                    tag = "b";
                    break;
                case "Italic":
                    tag = "i";
                    break;
                case "Underline":
                    tag = "u";
                    break;
                case "Hyperlink":
                    tag = "a";
                    extraAttributes = Attribute(element, "NavigateUri", "href");
                    break;
                case "LineBreak":
                    html.Append("<br />");
                    return;
                case "List":
                    string marker = (string)element.Attribute("MarkerStyle") ?? "Disc";
                    tag = marker == "Decimal" || marker == "LowerLatin" || marker == "UpperLatin" || marker == "LowerRoman" || marker == "UpperRoman" ? "ol" : "ul";
                    break;
                case "ListItem":
                    tag = "li";
                    break;
                case "Table":
                    tag = "table";
                    extraAttributes = " border=\"1\"";
                    break;
                case "TableRowGroup":
                    tag = "tbody";
                    break;
                case "TableRow":
                    tag = "tr";
                    break;
                case "TableCell":
                    tag = "td";
                    extraAttributes = Attribute(element, "ColumnSpan", "colspan") + Attribute(element, "RowSpan", "rowspan");
                    break;
                default:
                    // BlockUIContainer, InlineUIContainer, Figure, Floater...: their text only.
                    tag = null;
                    break;
            }

            string style = Style(element);
            bool plainRun = name == "Run" && style.Length == 0;
            if (tag != null && !plainRun)
            {
                html.Append('<').Append(tag).Append(extraAttributes);
                if (style.Length > 0)
                {
                    html.Append(" style=\"").Append(WebUtility.HtmlEncode(style)).Append('"');
                }
                html.Append('>');
            }

            if (name == "Run" && element.Attribute("Text") != null)
            {
                html.Append(WebUtility.HtmlEncode((string)element.Attribute("Text")));
            }
            foreach (XNode node in element.Nodes())
            {
                if (node is XText)
                {
                    // Whitespace between block elements is layout of the XAML, not text.
                    string value = ((XText)node).Value;
                    if (IsInline(name) || value.Trim().Length > 0)
                    {
                        html.Append(WebUtility.HtmlEncode(value));
                    }
                }
                else if (node is XElement)
                {
                    WriteElement((XElement)node, html);
                }
            }

            if (tag != null && !plainRun)
            {
                html.Append("</").Append(tag).Append('>');
            }
        }

        private static bool IsInline(string name)
        {
            return name == "Run" || name == "Span" || name == "Bold" || name == "Italic" || name == "Underline" || name == "Hyperlink" || name == "Paragraph";
        }

        private static string Attribute(XElement element, string xamlName, string htmlName)
        {
            string value = (string)element.Attribute(xamlName);
            return value == null ? string.Empty : " " + htmlName + "=\"" + WebUtility.HtmlEncode(value) + "\"";
        }

        // The CSS of the element's character and paragraph attributes.
        private static string Style(XElement element)
        {
            StringBuilder css = new StringBuilder();
            foreach (XAttribute attribute in element.Attributes())
            {
                string value = attribute.Value.Trim();
                switch (attribute.Name.LocalName)
                {
                    case "FontWeight":
                        css.Append("font-weight:").Append(value.ToLowerInvariant() == "normal" ? "normal" : "bold").Append(';');
                        break;
                    case "FontStyle":
                        css.Append("font-style:").Append(value.ToLowerInvariant() == "normal" ? "normal" : "italic").Append(';');
                        break;
                    case "TextDecorations":
                        string decoration = value.ToLowerInvariant().Replace("strikethrough", "line-through").Replace("baseline", "").Replace(",", " ").Trim();
                        css.Append("text-decoration:").Append(decoration.Length == 0 ? "none" : decoration).Append(';');
                        break;
                    case "FontSize":
                        double size;
                        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                        {
                            css.Append("font-size:").Append(size.ToString(CultureInfo.InvariantCulture)).Append("px;");
                        }
                        break;
                    case "FontFamily":
                        css.Append("font-family:").Append(value).Append(';');
                        break;
                    case "Foreground":
                        css.Append("color:").Append(Color(value)).Append(';');
                        break;
                    case "Background":
                        css.Append("background-color:").Append(Color(value)).Append(';');
                        break;
                    case "TextAlignment":
                        css.Append("text-align:").Append(value.ToLowerInvariant()).Append(';');
                        break;
                    case "Margin":
                    case "Padding":
                        string box = Thickness(value);
                        if (box != null)
                        {
                            css.Append(attribute.Name.LocalName.ToLowerInvariant()).Append(':').Append(box).Append(';');
                        }
                        break;
                }
            }
            return css.ToString();
        }

        // #AARRGGBB (WPF) to #RRGGBB; names and #RRGGBB as they are.
        private static string Color(string value)
        {
            if (value.StartsWith("#") && value.Length == 9)
            {
                return "#" + value.Substring(3);
            }
            return value;
        }

        // WPF "l,t,r,b" / "h,v" / "u" to CSS "t r b l".
        private static string Thickness(string value)
        {
            string[] parts = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] n = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i]))
                {
                    return null;
                }
            }
            Func<double, string> px = d => d.ToString(CultureInfo.InvariantCulture) + "px";
            switch (n.Length)
            {
                case 1: return px(n[0]);
                case 2: return px(n[1]) + " " + px(n[0]);
                case 4: return px(n[1]) + " " + px(n[2]) + " " + px(n[3]) + " " + px(n[0]);
                default: return null;
            }
        }
    }

    public static class HtmlToXamlConverter
    {
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly HashSet<string> VoidTags = new HashSet<string> { "br", "hr", "img", "input", "meta", "link", "col", "area", "base", "wbr" };
        private static readonly HashSet<string> BlockTags = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "table", "tbody", "thead", "tfoot", "tr", "td", "th", "blockquote", "pre", "section", "article", "header", "footer", "body", "html", "center", "hr" };
        private static readonly HashSet<string> SkippedTags = new HashSet<string> { "head", "script", "style", "title" };

        // A node of the parsed HTML: an element (Tag set) or a text (Text set).
        private class HtmlNode
        {
            public string Tag;
            public string Text;
            public Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public List<HtmlNode> Children = new List<HtmlNode>();
            public HtmlNode Parent;
        }

        /// <summary>
        /// The XAML of an HTML string: a FlowDocument when asFlowDocument, else a Section.
        /// </summary>
        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            XElement root = new XElement(Presentation + (asFlowDocument ? "FlowDocument" : "Section"));
            root.SetAttributeValue(XNamespace.Xml + "space", "preserve");
            HtmlNode document = Parse(htmlString ?? string.Empty);
            AddBlocks(root, document.Children, new Dictionary<string, string>());
            return root.ToString(SaveOptions.DisableFormatting);
        }

        #region HTML parsing

        private static HtmlNode Parse(string html)
        {
            HtmlNode document = new HtmlNode { Tag = "#document" };
            HtmlNode current = document;
            Regex token = new Regex(@"<!--.*?-->|<!\[CDATA\[.*?\]\]>|<![^>]*>|<\?[^>]*>|<(/?)([a-zA-Z][a-zA-Z0-9]*)((?:[^>""']|""[^""]*""|'[^']*')*)>", RegexOptions.Singleline);
            int index = 0;
            string skipUntil = null;
            foreach (Match m in token.Matches(html))
            {
                if (skipUntil == null && m.Index > index)
                {
                    AddText(current, html.Substring(index, m.Index - index));
                }
                index = m.Index + m.Length;
                if (!m.Groups[2].Success)
                {
                    continue;
                }

                string tag = m.Groups[2].Value.ToLowerInvariant();
                bool closing = m.Groups[1].Value == "/";
                if (skipUntil != null)
                {
                    if (closing && tag == skipUntil)
                    {
                        skipUntil = null;
                    }
                    continue;
                }
                if (closing)
                {
                    for (HtmlNode open = current; open != document; open = open.Parent)
                    {
                        if (open.Tag == tag)
                        {
                            current = open.Parent;
                            break;
                        }
                    }
                    continue;
                }
                if (SkippedTags.Contains(tag))
                {
                    if (!m.Groups[3].Value.TrimEnd().EndsWith("/"))
                    {
                        skipUntil = tag;
                    }
                    continue;
                }

                current = CloseImplied(current, document, tag);
                HtmlNode node = new HtmlNode { Tag = tag, Parent = current };
                ParseAttributes(m.Groups[3].Value, node.Attributes);
                current.Children.Add(node);
                if (!VoidTags.Contains(tag) && !m.Groups[3].Value.TrimEnd().EndsWith("/"))
                {
                    current = node;
                }
            }
            if (skipUntil == null && index < html.Length)
            {
                AddText(current, html.Substring(index));
            }
            return document;
        }

        // As browsers do: a new li, tr or td/th closes the open one of its kind, and any other block
        // (p, div, ul, table, h1...) closes an open p.
        private static HtmlNode CloseImplied(HtmlNode current, HtmlNode document, string tag)
        {
            string[] closes;
            switch (tag)
            {
                case "li": closes = new[] { "li" }; break;
                case "tr": closes = new[] { "tr" }; break;
                case "td":
                case "th": closes = new[] { "td", "th" }; break;
                case "tbody":
                case "thead":
                case "tfoot": return current;
                default:
                    if (!BlockTags.Contains(tag))
                    {
                        return current;
                    }
                    closes = new[] { "p" };
                    break;
            }
            for (HtmlNode open = current; open != document; open = open.Parent)
            {
                if (Array.IndexOf(closes, open.Tag) >= 0)
                {
                    return open.Parent;
                }
                if (open.Tag == "table" || open.Tag == "ul" || open.Tag == "ol" || (closes[0] == "p" && BlockTags.Contains(open.Tag)))
                {
                    break;
                }
            }
            return current;
        }

        private static void AddText(HtmlNode parent, string raw)
        {
            parent.Children.Add(new HtmlNode { Text = WebUtility.HtmlDecode(raw), Parent = parent });
        }

        private static void ParseAttributes(string text, Dictionary<string, string> attributes)
        {
            foreach (Match m in Regex.Matches(text, @"([a-zA-Z_:][-a-zA-Z0-9_:.]*)\s*(?:=\s*(?:""([^""]*)""|'([^']*)'|([^\s""'>/]+)))?"))
            {
                string value = m.Groups[2].Success ? m.Groups[2].Value : (m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value);
                attributes[m.Groups[1].Value] = WebUtility.HtmlDecode(value);
            }
        }

        #endregion

        #region XAML writing

        // Block content: block elements become blocks; runs of inline content are wrapped in a Paragraph.
        private static void AddBlocks(XElement parent, List<HtmlNode> nodes, Dictionary<string, string> inherited)
        {
            XElement paragraph = null;
            foreach (HtmlNode node in nodes)
            {
                if (node.Tag != null && BlockTags.Contains(node.Tag) && node.Tag != "hr")
                {
                    paragraph = null;
                    AddBlock(parent, node, inherited);
                }
                else if (node.Tag == "hr")
                {
                    paragraph = null;
                }
                else
                {
                    if (node.Text != null && paragraph == null && node.Text.Trim().Length == 0)
                    {
                        continue;
                    }
                    if (paragraph == null)
                    {
                        paragraph = new XElement(Presentation + "Paragraph");
                        parent.Add(paragraph);
                    }
                    AddInline(paragraph, node);
                }
            }
        }

        private static void AddBlock(XElement parent, HtmlNode node, Dictionary<string, string> inherited)
        {
            XElement element;
            switch (node.Tag)
            {
                case "p":
                case "h1":
                case "h2":
                case "h3":
                case "h4":
                case "h5":
                case "h6":
                case "pre":
                    element = new XElement(Presentation + "Paragraph");
                    if (node.Tag[0] == 'h')
                    {
                        element.SetAttributeValue("FontWeight", "Bold");
                        element.SetAttributeValue("FontSize", (new[] { 32, 24, 19, 16, 13, 11 })[node.Tag[1] - '1'].ToString(CultureInfo.InvariantCulture));
                    }
                    ApplyStyle(element, node, true);
                    parent.Add(element);
                    foreach (HtmlNode child in node.Children)
                    {
                        AddInline(element, child);
                    }
                    return;
                case "ul":
                case "ol":
                    element = new XElement(Presentation + "List", new XAttribute("MarkerStyle", node.Tag == "ol" ? "Decimal" : "Disc"));
                    ApplyStyle(element, node, true);
                    parent.Add(element);
                    foreach (HtmlNode child in node.Children)
                    {
                        if (child.Tag == "li")
                        {
                            AddBlock(element, child, inherited);
                        }
                        else if (child.Tag != null || child.Text.Trim().Length > 0)
                        {
                            XElement item = new XElement(Presentation + "ListItem");
                            element.Add(item);
                            AddBlocks(item, new List<HtmlNode> { child }, inherited);
                        }
                    }
                    return;
                case "li":
                    element = new XElement(Presentation + "ListItem");
                    if (parent.Name.LocalName != "List")
                    {
                        XElement list = new XElement(Presentation + "List", new XAttribute("MarkerStyle", "Disc"));
                        parent.Add(list);
                        parent = list;
                    }
                    ApplyStyle(element, node, true);
                    parent.Add(element);
                    AddBlocks(element, node.Children, inherited);
                    return;
                case "table":
                    element = new XElement(Presentation + "Table", new XAttribute("CellSpacing", "0"));
                    ApplyStyle(element, node, true);
                    parent.Add(element);
                    XElement group = new XElement(Presentation + "TableRowGroup");
                    element.Add(group);
                    AddRows(group, node.Children, inherited);
                    return;
                case "tr":
                case "td":
                case "th":
                case "tbody":
                case "thead":
                case "tfoot":
                    // Table parts outside a table: their content only.
                    AddBlocks(parent, node.Children, inherited);
                    return;
                default:
                    // div, body, section...: a Section when it carries style, else its content in place.
                    XElement section = new XElement(Presentation + "Section");
                    ApplyStyle(section, node, true);
                    if (section.HasAttributes)
                    {
                        parent.Add(section);
                        AddBlocks(section, node.Children, inherited);
                    }
                    else
                    {
                        AddBlocks(parent, node.Children, inherited);
                    }
                    return;
            }
        }

        private static void AddRows(XElement group, List<HtmlNode> nodes, Dictionary<string, string> inherited)
        {
            foreach (HtmlNode node in nodes)
            {
                if (node.Tag == "tbody" || node.Tag == "thead" || node.Tag == "tfoot")
                {
                    AddRows(group, node.Children, inherited);
                }
                else if (node.Tag == "tr")
                {
                    XElement row = new XElement(Presentation + "TableRow");
                    ApplyStyle(row, node, true);
                    group.Add(row);
                    foreach (HtmlNode cellNode in node.Children)
                    {
                        if (cellNode.Tag == "td" || cellNode.Tag == "th")
                        {
                            XElement cell = new XElement(Presentation + "TableCell");
                            string span;
                            if (cellNode.Attributes.TryGetValue("colspan", out span))
                            {
                                cell.SetAttributeValue("ColumnSpan", span);
                            }
                            if (cellNode.Attributes.TryGetValue("rowspan", out span))
                            {
                                cell.SetAttributeValue("RowSpan", span);
                            }
                            if (cellNode.Tag == "th")
                            {
                                cell.SetAttributeValue("FontWeight", "Bold");
                            }
                            cell.SetAttributeValue("BorderBrush", "#FF000000");
                            cell.SetAttributeValue("BorderThickness", "1");
                            ApplyStyle(cell, cellNode, true);
                            row.Add(cell);
                            AddBlocks(cell, cellNode.Children, inherited);
                            if (!cell.HasElements)
                            {
                                cell.Add(new XElement(Presentation + "Paragraph"));
                            }
                        }
                    }
                }
            }
        }

        private static void AddInline(XElement parent, HtmlNode node)
        {
            if (node.Text != null)
            {
                string text = Regex.Replace(node.Text, @"\s+", " ");
                if (text.Length > 0)
                {
                    parent.Add(new XElement(Presentation + "Run", text));
                }
                return;
            }

            XElement element;
            switch (node.Tag)
            {
                case "br":
                    parent.Add(new XElement(Presentation + "LineBreak"));
                    return;
                case "b":
                case "strong":
                    element = new XElement(Presentation + "Bold");
                    break;
                case "i":
                case "em":
                    element = new XElement(Presentation + "Italic");
                    break;
                case "u":
                case "ins":
                    element = new XElement(Presentation + "Underline");
                    break;
                case "a":
                    element = new XElement(Presentation + "Hyperlink");
                    string href;
                    if (node.Attributes.TryGetValue("href", out href) && Uri.IsWellFormedUriString(href, UriKind.RelativeOrAbsolute))
                    {
                        element.SetAttributeValue("NavigateUri", href);
                    }
                    break;
                case "img":
                case "hr":
                    return;
                default:
                    element = new XElement(Presentation + "Span");
                    if (node.Tag == "s" || node.Tag == "strike" || node.Tag == "del")
                    {
                        element.SetAttributeValue("TextDecorations", "Strikethrough");
                    }
                    break;
            }
            ApplyStyle(element, node, false);
            parent.Add(element);
            foreach (HtmlNode child in node.Children)
            {
                AddInline(element, child);
            }
            if (BlockTags.Contains(node.Tag))
            {
                // A block inside a paragraph: its text, then a line break.
                parent.Add(new XElement(Presentation + "LineBreak"));
            }
        }

        // Maps the style attribute (and font color/size/face) to XAML attributes.
        private static void ApplyStyle(XElement element, HtmlNode node, bool isBlock)
        {
            string value;
            if (node.Attributes.TryGetValue("color", out value))
            {
                element.SetAttributeValue("Foreground", value);
            }
            if (node.Attributes.TryGetValue("face", out value))
            {
                element.SetAttributeValue("FontFamily", value);
            }
            if (isBlock && node.Attributes.TryGetValue("align", out value))
            {
                SetAlignment(element, value);
            }
            if (!node.Attributes.TryGetValue("style", out value))
            {
                return;
            }
            foreach (string declaration in value.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string property = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                string v = declaration.Substring(colon + 1).Trim();
                switch (property)
                {
                    case "font-weight":
                        int weight;
                        bool bold = v.ToLowerInvariant() == "bold" || v.ToLowerInvariant() == "bolder" || (int.TryParse(v, out weight) && weight >= 600);
                        element.SetAttributeValue("FontWeight", bold ? "Bold" : "Normal");
                        break;
                    case "font-style":
                        element.SetAttributeValue("FontStyle", v.ToLowerInvariant() == "normal" ? "Normal" : "Italic");
                        break;
                    case "text-decoration":
                    case "text-decoration-line":
                        string l = v.ToLowerInvariant();
                        element.SetAttributeValue("TextDecorations", l.Contains("underline") ? "Underline" : (l.Contains("line-through") ? "Strikethrough" : (l.Contains("overline") ? "OverLine" : null)));
                        break;
                    case "color":
                        element.SetAttributeValue("Foreground", v);
                        break;
                    case "background-color":
                    case "background":
                        if (v.StartsWith("#") || Regex.IsMatch(v, "^[a-zA-Z]+$"))
                        {
                            element.SetAttributeValue("Background", v);
                        }
                        break;
                    case "font-size":
                        double size = FontSize(v);
                        if (size > 0)
                        {
                            element.SetAttributeValue("FontSize", size.ToString(CultureInfo.InvariantCulture));
                        }
                        break;
                    case "font-family":
                        element.SetAttributeValue("FontFamily", v.Replace("\"", "").Replace("'", ""));
                        break;
                    case "text-align":
                        if (isBlock)
                        {
                            SetAlignment(element, v);
                        }
                        break;
                }
            }
        }

        private static void SetAlignment(XElement element, string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "left": element.SetAttributeValue("TextAlignment", "Left"); break;
                case "right": element.SetAttributeValue("TextAlignment", "Right"); break;
                case "center": element.SetAttributeValue("TextAlignment", "Center"); break;
                case "justify": element.SetAttributeValue("TextAlignment", "Justify"); break;
            }
        }

        // px as it is, pt as 4/3 px, em as 16 px; 0 when it cannot be read.
        private static double FontSize(string value)
        {
            Match m = Regex.Match(value.Trim().ToLowerInvariant(), @"^([0-9]*\.?[0-9]+)\s*(px|pt|em|rem)?$");
            if (!m.Success)
            {
                return 0;
            }
            double size = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (m.Groups[2].Value)
            {
                case "pt": return Math.Round(size * 4 / 3, 2);
                case "em":
                case "rem": return size * 16;
                default: return size;
            }
        }

        #endregion
    }
}
