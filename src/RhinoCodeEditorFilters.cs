/*
 * Defines serializable filters for browser library paths and code. RegexBrowserPathFilter tests
 * the endpoint title of each path against a regex, returns its Include or Exclude action on a
 * match and Default otherwise, and returns Default for every code. BrowserFilterSerializer handles
 * the regex filter as a nested "filter" entry tagged with type "regex", and reads back nothing
 * else.
 */
using System;
using System.Text.RegularExpressions;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;


namespace RhinoCodeEditor
{
[DataSerializer(typeof(BrowserFilterSerializer))]
    public abstract class BrowserFilter : ISerializable
    {
        public abstract BrowserFilterAction TryInspectPath(ILibraryPath path, out ILibraryPath inspected);
        public abstract BrowserFilterAction TryInspectCode(ICode code, out ICode inspected);
        public abstract void Read(IReader reader);
        public abstract void Write(IWriter writer);
    }

    public sealed class RegexBrowserPathFilter : BrowserFilter
    {
        public Regex Expression
        {
            get; private set;
        }

        public BrowserFilterAction Action
        {
            get; private set;
        } = BrowserFilterAction.Include;

        public RegexBrowserPathFilter(Regex regex, bool excludePath = false)
        {
            Expression = regex;
            Action = excludePath ? BrowserFilterAction.Exclude : BrowserFilterAction.Include;
        }

        /// <summary>
        /// With Expression "^_" and action Exclude, an endpoint "_draft" sets inspected to the path
        /// and returns Exclude, while "main" leaves inspected null and returns Default.
        /// </summary>
        public override BrowserFilterAction TryInspectPath(ILibraryPath path, out ILibraryPath inspected)
        {
            inspected = null;

            var endpointTitle = path.Uri.GetEndpointTitle();

            if (Expression.IsMatch(endpointTitle))
            {
                inspected = path;

                return Action;
            }

            return BrowserFilterAction.Default;
        }

        /// <summary>
        /// Code items are never matched; this filter acts on paths only.
        /// </summary>
        public override BrowserFilterAction TryInspectCode(ICode code, out ICode inspected)
        {
            inspected = null;

            return BrowserFilterAction.Default;
        }

        /// <summary>
        /// Accepts two layouts. In the keyed one, "pattern" is read with an optional "excludePath".
        /// Otherwise a bare string is taken as the pattern and the filter excludes. An invalid
        /// pattern is replaced with ".*", which matches every title.
        /// </summary>
        public override void Read(IReader reader)
        {
            bool excludePath;

            if (reader.TryReadString("pattern", out var patternValue))
            {
                _ = reader.TryReadBoolean("excludePath", out excludePath);
            }
            else
            {
                patternValue = reader.ReadString();
                excludePath = true;
            }

            try
            {
                Expression = new Regex(patternValue);
            }
            catch
            {
                Expression = new Regex(".*");
            }

            Action = excludePath ? BrowserFilterAction.Exclude : BrowserFilterAction.Include;
        }

        /// <summary>
        /// excludePath is written only when true, so include filters store just the pattern.
        /// </summary>
        public override void Write(IWriter writer)
        {
            var patternValue = Expression.ToString();
            var excludePath = Action == BrowserFilterAction.Exclude;

            writer.WriteString("pattern", patternValue);

            if (excludePath)
            {
                writer.WriteBoolean("excludePath", true);
            }
        }
    }

    public sealed class BrowserFilterSerializer : DataSerializer<BrowserFilter>
    {
        /// <summary>
        /// Other filter types write nothing, yet the method still returns true.
        /// </summary>
        public override bool TryWrite(IWriter writer, BrowserFilter data)
        {
            if (data is RegexBrowserPathFilter regexFilter)
            {
                writer.WriteString("type", "regex");
                writer.Write("filter", regexFilter);
            }

            return true;
        }

        /// <summary>
        /// Returns false with null data when the type tag is missing or is not "regex".
        /// </summary>
        public override bool TryRead(IReader reader, out BrowserFilter data)
        {
            if (reader.TryReadString("type", out var type) && type == "regex")
            {
                data = reader.Read<RegexBrowserPathFilter>("filter");
                return true;
            }

            data = null;
            return false;
        }
    }
}
