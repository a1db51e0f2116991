/*
 * Builds the JavaScript statements and JSON strings that the text view sends to its page. Every
 * method is static and returns text; none of them touches the page itself. Most of them join a
 * dotted function path with _buildFunction, serialize their arguments to JSON, and wrap both with
 * _functionCall into a "path(args);" statement. Annotation methods pass "document" as the first
 * argument. Highlighter styles are generated as CSS text and delivered through CssReady under a
 * per-highlighter style id. Note elements carry a data-noteid attribute that FireClickFromNote
 * later selects on.
 */
using System;
using core.sybeTor.annotations;
using core.sybeTor.dailyReading;
using core.sybeTor.ePub.contentParsing.util;
using core.sybeTor.location;
using core.sybeTor.util;
using core.talleVia.exception;
using core.talleVia.json;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.sax2;
using core.talleVia.xml.sax2.nodes;
using core.melreTor.readerSettings;

namespace core.melreTor.webTextView
{
    internal class otJavascriptManager : otObject
    {
        /// <summary>
        /// Joins the parts with dots. For example, "BiblePlus", "TextView", "setScrollMethod" gives
        /// BiblePlus.TextView.setScrollMethod. The count argument does not affect the result.
        /// </summary>
        static String _buildFunction(int count, params string[] args)
        {
            return String.Join(".",args);
        }

        /// <summary>
        /// Produces one statement: the function, the arguments inside parentheses, and a trailing
        /// semicolon. For example, "a.b" and "1, 2" give a.b(1, 2);. An empty argument string gives
        /// a.b();.
        /// </summary>
        static otString _functionCall(string function, string arguments)
        {
            return otString.StringWithFormat("%1$@(%2$@);", function, arguments);
        }
        
        public static otString BeginChangeLocation(otDocumentLocation newLocation)
        {
            // call BiblePlus.TextView.Location.beginChangeLocation(<json string>)

            return _functionCall(_buildFunction(4, "BiblePlus", "TextView", "Location", "beginChangeLocation"), newLocation.ToJsonValue().Stringify().ToPlatformString());
        }

        /// <summary>
        /// Targets the webTextView object, not the BiblePlus namespace, and takes no arguments.
        /// </summary>
        public static otString ClearTextContent()
        {
            return _functionCall(_buildFunction(2, "webTextView", "resetPage"), "");
        }

        /// <summary>
        /// Passes the whole view, serialized to JSON, as the single argument of setCoreTextView.
        /// </summary>
        public static otString InitializeWebTextView(otWebTextView webTextView)
        {
            var json = webTextView.ToJsonValue().Stringify();

            return _functionCall(_buildFunction(3, "BiblePlus", "TextView", "setCoreTextView"), json.ToPlatformString());
        }

        /// <summary>
        /// Emits an assignment rather than a call. For example, start 10 and end 20 give
        /// BiblePlus.TextView.blockRange = { first: 10, last: 20 };.
        /// </summary>
        public static otString SetBlockRange(long start, long end)
        {
            return otString.StringWithFormat("%1$@.%2$@.blockRange = { first: %3$lli, last: %4$lli };", 
            "BiblePlus", "TextView", start, end);
        }

        public static otString ContentScrolled()
        {
            return _functionCall(_buildFunction(4, "BiblePlus", "TextView", "Scrolling", "contentScrolled"), "");
        }

        /// <summary>
        /// Stringifies the CSS as a JSON string, so quotes and newlines inside it are escaped for
        /// the script. When tagId is present it becomes a second quoted argument. For example, the
        /// result could be BiblePlus.Core.cssReady("…css…", "hl-style-7");.
        /// </summary>
        public static otString CssReady(otString cssString, otString tagId)
        {
            otMutableString buf = otMutableString.CreateMutableString(cssString.ToJsonValue().Stringify());
            if (tagId != null)
            {
                buf.AppendFormat(", %1$@", tagId.ToJsonValue().Stringify().ToPlatformString());
            }
            
            otString retval = _functionCall(_buildFunction(3, "BiblePlus", "Core", "cssReady"), buf.ToPlatformString());
            buf = null;
            
            return retval;
        }

        public static otString HyperlinkEventData(int hyperlinkType, IJsonValue hyperlinkData, long productId)
        {
            // Returns bare JSON object text, not a function call. hyperlinkData is embedded as
            // already-stringified JSON, and the product id goes under bookId.
            return otString.StringWithFormat(
                "{\"type\":%1$d,\"data\":%2$@,\"bookId\":%3$lli}",
                hyperlinkType, hyperlinkData.Stringify().ToPlatformString(), productId);
        }

        public static otString AddDailyReadingButton(otDRButton button)
        {
            // The call's arguments are the document followed by an object that holds the button's
            // outer HTML and its location.
            string function = _buildFunction(3, "BiblePlus", "DailyReading", "addDailyReadingButton");

            string html = otXmlElement.OuterXml(button.GetButtonElement());

            IJsonObject buttonJson = otJsonUtility.CreateObject();
            buttonJson.AddString("html", html);
            // This computes the location that follows the button's location; the JSON sent below
            // uses the button's own location.
            var nextDayLocation = otVerseLocation.CreateFromCopy(button.GetLocation()).NextLocation();
            buttonJson.AddValue("location", button.GetLocation().ToJsonValue());

            otString jsonString = otString.StringWithFormat("document, %1$@", buttonJson.Stringify().ToPlatformString());
            buttonJson = null;

            return _functionCall(function, jsonString.ToPlatformString());
        }

        public static otString AddHighlight(otAnnotation highlight)
        {
            String function = _buildFunction(4, "BiblePlus", "Annotations", "Highlights", "addHighlights");
            
            // Wraps the single highlight in a one-element array, so the same addHighlights
            // function serves both overloads.
            otString jsonString = otString.StringWithFormat("document, [%1$@]", highlight.ToJsonValue().Stringify().ToPlatformString());
            
            return _functionCall(function, jsonString.ToPlatformString());
        }

        public static otString AddHighlights(otArray<otAnnotation> highlights)
        {
            // "addHighlights" that takes an array of json objects for highlights
            string function = _buildFunction(4, "BiblePlus", "Annotations", "Highlights", "addHighlights");

            // The serialized array is already bracketed, so no extra brackets are added around it.
            otString jsonString = otString.StringWithFormat("document, %1$@", highlights.ToJsonValue().Stringify().ToPlatformString());

            return _functionCall(function, jsonString.ToPlatformString());
        }

        public static otString RemoveHighlight(otAnnotation highlight)
        {
            return RemoveHighlight(highlight.GetObjectId());
        }

        public static otString RemoveHighlight(long highlightId)
        {
            var function = _buildFunction(4, "BiblePlus", "Annotations", "Highlights", "removeHighlight");
            
            // Sends the id as a quoted string. For example, 42 gives …removeHighlight("42");.
            return _functionCall(function,otString.StringWithFormat("\"%1$lli\"", highlightId).ToPlatformString());
        }

        /// <summary>
        /// Generates the CSS for one highlighter's class and hands it to CssReady under the style
        /// id hl-style-&lt;id&gt;, so reloading a highlighter replaces its earlier CSS.
        /// </summary>
        public static otString LoadBrush(otAnnotationHighlighter hl, bool show)
        {
            // Visibility is taken from reader setting 1233, negated, and that value replaces the
            // incoming show argument. When the setting is true, empty CSS is sent under the style
            // id, and that clears the highlighter's styling.
            show = !melreTorSettings.Instance().GetBoolForId(1233, false);
            otString styleId = otString.StringWithFormat("hl-style-%1$lli", hl.GetObjectId());
            // this next css will remove all styling when we remove the CSS 
            if (!show)
            {
                return CssReady(otString.StringWithWChars(""), styleId);
            }

            otMutableString css = otMutableString.CreateMutableString();
            
            // build CSS
            otString cls = otString.StringWithFormat(".hl-%1$lli", hl.GetObjectId());
            // Channels are formatted as integers. For example, red 255, green 200 and blue 0 give
            // "255,200,0", which is inserted into each rgba().
            otString colorString = otString.StringWithFormat("%1$lli,%2$lli,%3$lli", hl.GetRed(),hl.GetGreen(),hl.GetBlue());
            
            // Brush highlighters get this text-shadow rule and also the radial background rule
            // below, because both checks test the same condition.
            if (hl.IsBrushHighlighter())
                css.AppendFormat("%1$@ { text-shadow: .25em 0px 7px rgba(%2$@, .4), -.15em 0px 7px rgba(%2$@, .4)}",cls.ToPlatformString(), colorString.ToPlatformString());
            
            if (hl.IsBrushHighlighter()) // behind text highlight
            {
                // Intensity is treated as a percentage. For example, intensity 50 adds .14 × .5 =
                // .07, giving from .17 and to .37. In the standard gradient the centre takes the
                // to value and the edge takes the from value. %% emits a literal percent sign.
                var intensityAdjust = .14d * (hl.GetIntensity() * .01d);
                double from = .1 + intensityAdjust, to = .3 + intensityAdjust;
                
                otString gradient = otString.StringWithFormat("rgba(%1$@, %3$f) 0%%, rgba(%1$@, %2$f) 100%%", colorString.ToPlatformString(), from, to);
                otString oldgradient = otString.StringWithFormat("color-stop(0, rgba(%1$@, %2$f)), color-stop(1, rgba(%1$@, %3$f))", colorString.ToPlatformString(), from, to);
                css.AppendFormat("%1$@ {             background-image: -ms-radial-gradient(center, ellipse closest-side,              %2$@); /* IE10 Consumer Preview */             background-image: -moz-radial-gradient(center, ellipse closest-side,             %2$@); /* Mozilla Firefox */             background-image: -o-radial-gradient(center, ellipse closest-side,               %2$@); /* Opera */             background-image: -webkit-gradient(radial, center center, 0, center center, 140, %3$@); /* Webkit (Safari/Chrome 10) */             background-image: -webkit-radial-gradient(center, ellipse cover,                 %2$@); /* Webkit (Chrome 11+) */             background-image: radial-gradient(ellipse closest-side at center,                %2$@); /* W3C Markup, IE10 Release Preview */         }",
                    cls.ToPlatformString(), gradient.ToPlatformString(), oldgradient.ToPlatformString());
    
            }
            else if (hl.IsPenUnderlineHighlighter())
            {
                // For example, intensity 100 adds .2, giving from .7 and to .9. The horizontal
                // gradient runs .25 at both ends, to near the edges at 3% and 97%, and from in the
                // middle at 50%.
                double intensityAdjust = .2d * (hl.GetIntensity() * .01d);
                double from = .5d + intensityAdjust, to = .7d + intensityAdjust;

                otString gradient = otString.StringWithFormat("rgba(%1$@,.25) 0%%, rgba(%1$@, %3$f) 3%%, rgba(%1$@, %2$f) 50%%, rgba(%1$@, %3$f) 97%%, rgba(%1$@,.25) 100%%", 
                    colorString.ToPlatformString(), from, to);
                otString oldgradient = otString.StringWithFormat("color-stop(0, rgba(%1$@, .25)), color-stop(0.3, rgba(%1$@, %3$f)), color-stop(0.5, rgba(%1$@, %2$f)), color-stop(0.97, rgba(%1$@, %3$f)), color-stop(1, rgba(%1$@, .25))", colorString.ToPlatformString(), from, to);
                css.AppendFormat("%1$@ {             background-image: -ms-linear-gradient(left,                     %2$@); /* IE10 Consumer Preview */             background-image: -moz-linear-gradient(left,                    %2$@); /* Mozilla Firefox */             background-image: -o-linear-gradient(left,                      %2$@); /* Opera */             background-image: -webkit-gradient(linear, left top, right top, %3$@); /* Webkit (Safari/Chrome 10) */             background-image: -webkit-linear-gradient(left,                 %2$@); /* Webkit (Chrome 11+) */             background-image: linear-gradient(to right,                     %2$@); /* W3C Markup, IE10 Release Preview */         }",
                    cls.ToPlatformString(), gradient.ToPlatformString(), oldgradient.ToPlatformString());
            }
            else if (hl.IsUnderlineHighlighter())
            {
                // Alpha ranges from .2 at intensity 0 to 1.0 at intensity 100; intensity 50 gives
                // .6. Both stops use the same colour, so the background image is one solid band.
                double intensityAdjust = .8d * (hl.GetIntensity() * .01d);
                double alpha = .2d + intensityAdjust;
                otString gradient = otString.StringWithFormat("rgba(%1$@,%2$f)", colorString.ToPlatformString(), alpha);
                
                otString newgradient = otString.StringWithFormat("%1$@ 100%%, %1$@ 100%%",gradient.ToPlatformString());
                otString oldgradient = otString.StringWithFormat("color-stop(0, %1$@), color-stop(1, %1$@)", gradient.ToPlatformString());
                css.AppendFormat("%1$@ {             background-image: -ms-linear-gradient(top,                        %2$@); /* IE10 Consumer Preview */             background-image: -moz-linear-gradient(top,                       %2$@); /* Mozilla Firefox */             background-image: -o-linear-gradient(top,                         %2$@); /* Opera */             background-image: -webkit-gradient(linear, left top, left bottom, %3$@); /* Webkit (Safari/Chrome 10) */             background-image: -webkit-linear-gradient(top,                    %2$@); /* Webkit (Chrome 11+) */             background-image: linear-gradient(to bottom,                      %2$@); /* W3C Markup, IE10 Release Preview */         }",
                    cls.ToPlatformString(), newgradient.ToPlatformString(), oldgradient.ToPlatformString());
            }

            // now set the background image, size, and position
            
            otString backgroundSize = otString.StringWithWChars("50% 100%");
            // Underline styles tile across the full width at the line's pixel height; for example,
            // line width 3 gives "100% 3px". Brushes keep "50% 100%".
            if (hl.IsPenUnderlineHighlighter() || hl.IsUnderlineHighlighter())
                backgroundSize = otString.StringWithFormat("100%% %1$dpx", hl.GetLineWidth());
            // Underline bands sit near the bottom of the line at 96%, while brushes are placed at
            // the top.
            var heightOffset = "96%";
            if (hl.IsBrushHighlighter())
            {
                heightOffset = "top";
            }
            css.AppendFormat("%1$@ {         background-repeat: repeat-x;         background-size: %2$@;         background-position: center %3$@;     }",
                cls.ToPlatformString(), backgroundSize.ToPlatformString(), heightOffset);
            otString retval = css.ToOTString();
            css = null;
            // Each call builds two rules, or three for a brush, for the same class name.
            return CssReady(retval, styleId);
        }

        
        /// <summary>
        /// Concatenates one cssReady statement per highlighter into a single script. A null array
        /// yields an empty string.
        /// </summary>
        public static otString LoadBrushes(otArray<otAnnotationHighlighter> brushes, bool show)
        {
            // loop through brushes and add
            otMutableString retval = otMutableString.CreateMutableString();
            if (brushes != null)
            {
                for (int i = 0; i < brushes.Length(); i++)
                {
                    retval.Append((string)LoadBrush(brushes.GetAt(i), show), -1);
                }
            }
            otString ret = retval.ToOTString();
            retval = null;
            return ret;
        }

        /// <summary>
        /// Returns an empty JSON object when the note is null or has no main active location. The
        /// location key is added only when a document location exists, and the product id falls
        /// back to 0 when it does not.
        /// </summary>
        static IJsonObject _createNoteObject(otAnnotation note)
        {
            IJsonObject noteObject = otJsonUtility.CreateObject();
            if (note != null)
            {
                otAnnotationLocation loc = note.GetMainActiveAnnotationLocation();
                if (loc != null)
                {
                    otDocumentLocation docLocation = loc.GetDocumentLocation();
                    String html = otXmlElement.OuterXml(CreateNoteHTMLElement(note, docLocation != null ? docLocation.GetProductId() : 0));
                    if (docLocation != null)
                    {
                        noteObject.AddValue("location", docLocation.ToJsonValue());
                    }
                    noteObject.AddString("html", html);
                    noteObject.AddString("id", otString.StringWithFormat("%1$lli", note.GetObjectId()).ToPlatformString());
                }
            }

            return noteObject;
        }

        public static otString InsertNote(otAnnotation note)
        {
            String function = _buildFunction(3, "BiblePlus", "Annotations", "addNotes");

            // The single note is placed in a one-element array, so addNotes always receives an
            // array.
            IJsonObject noteObject = _createNoteObject(note);
            otString jsonString = otString.StringWithFormat("document, [%1$@]", noteObject.Stringify().ToPlatformString());
            noteObject = null;

            return _functionCall(function, jsonString.ToPlatformString());
        }

        public static otString InsertNotes(otArray<otAnnotation> notes)
        {
            String function = _buildFunction(3, "BiblePlus", "Annotations", "addNotes");

            IJsonArray notesArray = CreateNotesArray(notes);
            otString jsonString = otString.StringWithFormat("document, %1$@", notesArray.Stringify().ToPlatformString());
            notesArray = null;

            return _functionCall(function, jsonString.ToPlatformString());
        }

        /// <summary>
        /// Adds one entry per array slot in order; null notes become empty objects rather than
        /// being skipped.
        /// </summary>
        public static IJsonArray CreateNotesArray(otArray<otAnnotation> notes)
        {
            var notesArray = otJsonUtility.CreateArray();
            for (int i = 0; i < notes.Length(); i++)
            {
                IJsonObject noteObject = _createNoteObject(notes.GetAt(i));
                notesArray.AddValue(noteObject);
                noteObject = null;
            }
            return notesArray;
        }

        /// <summary>
        /// Unlike InsertNote, this method rejects null and throws otArgumentNullException.
        /// </summary>
        public static otString UpdateNoteIcon(otAnnotation note)
        {
            if (note == null)
            {
                throw new otArgumentNullException("note");   
            }
            String function = _buildFunction(3, "BiblePlus", "Annotations", "updateNoteIcon");
            
            String iconString = note.GetIconString().ToPlatformString();
            // Both the id and the icon name are sent as quoted strings. For example, the result
            // could be …updateNoteIcon("42", "icon");.
            otString jsonString = otString.StringWithFormat("\"%1$lli\", \"%2$@\"", note.GetObjectId(), iconString);

            return _functionCall(function, jsonString.ToPlatformString());
        }

        public static otString RemoveNote(otAnnotation note)
        {
            if (note == null)
            {
                throw new otArgumentNullException("note");
            }
            return RemoveNote(note.GetObjectId());
        }
        
        public static otString RemoveNote(long noteId)
        {
            String function = _buildFunction(3, "BiblePlus", "Annotations", "removeNote");

            // Sends the id quoted, in the same way as RemoveHighlight.
            otString jsonString = otString.StringWithFormat("\"%1$lli\"", noteId);

            return _functionCall(function, jsonString.ToPlatformString());
        }

        /// <summary>
        /// Builds &lt;svg class="note" data-noteid="ID"&gt; around a &lt;use&gt; child that
        /// references "#" plus the icon name. The data-noteid attribute is what FireClickFromNote
        /// selects on. The productId argument is not read here.
        /// </summary>
        public static otXmlElement CreateNoteHTMLElement(otAnnotation note, long productId)
        {
            otXmlElement noteElement = new otXmlElement("svg", null);
            noteElement.SetAttr("class", "note");
            noteElement.SetAttr("data-noteid", otString.StringWithFormat("%1$lli", note.GetObjectId()).ToPlatformString());

            // svg element
            otString iconString = note.GetIconString().ToPlatformString();
            otXmlElement useElement = new otXmlElement("use", null);
            useElement.SetAttr("xlink:href", "#" + iconString);
            noteElement.AppendChild(useElement);

            return noteElement;
        }

        public static otString FireClickFromNote(otAnnotation note)
        {
            String function = _buildFunction(3, "BiblePlus", "Core", "fireClickFromSelector");
            // Builds a CSS attribute selector for the element that CreateNoteHTMLElement produced.
            // For example, id 42 gives "[data-noteid='42']".
            otString param = otString.StringWithFormat("\"[data-noteid='%1$lli']\"", note.GetObjectId());
            return _functionCall(function, param.ToPlatformString());
        }

        public static otString ClearSelection()
        {
            var function = _buildFunction(4, "BiblePlus", "TextView", "TextSelection", "clearSelection");
            
            return _functionCall(function, "");
        }

        /// <summary>
        /// Builds webTextView.addContent(first, afterSection, "html", extras);. A null extras value
        /// is sent as {}.
        /// </summary>
        public static otString AddText(string htmlContent, long firstBlockId, long firstBlockAfterSection, IJsonObject extras)
        {
            string function = _buildFunction(2, "webTextView", "addContent");

            otMutableString escapedContent = otMutableString.CreateMutableString(htmlContent);
            // Escapes the HTML so it fits inside a double-quoted JS string. Backslashes must be
            // doubled first, because the later steps add backslashes that must not be doubled
            // again. For example, a"b becomes a\"b, and a line break becomes \n.
            escapedContent.Replace("\\", "\\\\", false);
            escapedContent.Replace("\"", "\\\"", false);
            escapedContent.Replace("\r", "\\r", false);
            escapedContent.Replace("\n", "\\n", false);

            var jsonString = otString.StringWithFormat("%1$lli, %2$lli, \"%3$@\", %4$@", firstBlockId, firstBlockAfterSection, escapedContent.ToPlatformString(),
                extras != null ? extras.Stringify().ToPlatformString() : "{}");
            escapedContent = null;

            var retval = _functionCall(function, jsonString.ToPlatformString());
            return retval;
        }

        public static otString SetSearchHits(otArray<otEPubSearchResultLocation> words, otEPubSearchResultLocation activeLocation)
        {
            String function = _buildFunction(4, "BiblePlus", "TextView", "Search", "setSearchHits");

            otMutableString jsonString = otMutableString.CreateMutableString();
            if (words != null)
            {
                // A null words array is sent as the literal null. The active hit is appended as a
                // second argument only when one exists, so the page receives one argument or two.
                jsonString.Append((string)words.ToJsonValue().Stringify(), -1);
            }
            else
            {
                jsonString.Append("null", -1);
            }
            if (activeLocation != null)
            {
                jsonString.AppendFormat(", %@", activeLocation.ToJsonValue().Stringify().ToPlatformString());
            }
            otString retval = _functionCall(function, jsonString.ToPlatformString());
            jsonString = null;
            return retval;
        }

        public static otString PreviousSearchHit()
        {
            var function = _buildFunction(4, "BiblePlus", "TextView", "Search", "previousSearchHit");
            return _functionCall(function, "");
        }

        public static otString NextSearchHit()
        {
            var function = _buildFunction(4, "BiblePlus", "TextView", "Search", "nextSearchHit");
            return _functionCall(function, "");
        }

        public static otString SetOrientation(int orientation)
        {
            // The value 1 selects 'horizontal'; every other value selects 'vertical'. The result
            // is passed as a quoted JS string literal.
            var scrollMode = orientation == 1 ? "'horizontal'" : "'vertical'";
            return _functionCall(_buildFunction(3, "BiblePlus", "TextView", "setScrollMethod"), scrollMode);
        }
    }
}
