// Stand-in for XNA Framework 3.1: Effect read from a .fx source; its global uniform declarations become Parameters (values are stored, nothing is shaded) and its technique/pass blocks become Techniques and Passes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect
    {
        private static readonly HashSet<string> NotParameters = new HashSet<string>
        {
            "technique", "technique10", "pass", "struct", "typedef", "static", "return", "sampler_state"
        };

        private EffectTechnique currentTechnique;

        private Effect(GraphicsDevice graphicsDevice, EffectParameterCollection parameters, EffectTechniqueCollection techniques)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = parameters;
            Techniques = techniques;
            currentTechnique = techniques[0];
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }

        public EffectTechnique CurrentTechnique
        {
            get { return currentTechnique; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                currentTechnique = value;
            }
        }

        /// <summary>
        /// Begin and End do nothing in this stub, while in XNA they bracket the drawing done with
        /// the current technique's passes on the device.
        /// </summary>
        public void Begin()
        {
        }

        public void End()
        {
        }

        /// <summary>
        /// Reads the top-level statements of an effect source: a declaration such as
        /// `float SampleWeights[15];` or `uniform float4x4 WorldViewProj : WORLDVIEWPROJECTION = ...;`
        /// gives a parameter for each name; `technique NAME { pass NAME { ... } }` gives a technique
        /// with its passes. An effect has at least one technique and each technique one pass.
        /// </summary>
        internal static Effect FromSource(GraphicsDevice graphicsDevice, string source)
        {
            // XNA compiles effect source with the HLSL compiler and fails on errors. This stub
            // only scans the text with regular expressions, so nothing is compiled or checked.
            source = Regex.Replace(source, @"/\*.*?\*/", " ", RegexOptions.Singleline);
            source = Regex.Replace(source, @"//[^\n]*", " ");
            // Simple macros such as `#define SAMPLE_COUNT 15` may size arrays.
            foreach (Match define in Regex.Matches(source, @"^\s*#define\s+(\w+)[ \t]+([^\n]+)$", RegexOptions.Multiline))
                source = Regex.Replace(source, @"\b" + define.Groups[1].Value + @"\b", define.Groups[2].Value.Trim());
            // Every other preprocessor line is dropped. Both branches of an #if or #ifdef are
            // therefore read, unlike the HLSL preprocessor, which keeps only the branch whose
            // condition holds.
            source = Regex.Replace(source, @"^\s*#[^\n]*", " ", RegexOptions.Multiline);

            var parameters = new List<EffectParameter>();
            var techniques = new List<EffectTechnique>();
            foreach (var statement in TopLevelStatements(source))
            {
                var technique = Regex.Match(statement.Head, @"^technique\w*\s+(\w+)");
                if (technique.Success)
                {
                    var passes = Regex.Matches(statement.Body, @"\bpass\s+(\w+)").Cast<Match>()
                        .Select(m => new EffectPass(m.Groups[1].Value)).ToList();
                    if (passes.Count == 0)
                        passes.Add(new EffectPass("P0"));
                    techniques.Add(new EffectTechnique(technique.Groups[1].Value, new EffectPassCollection(passes)));
                    continue;
                }
                parameters.AddRange(Declarations(statement.Head));
            }
            if (techniques.Count == 0)
                techniques.Add(new EffectTechnique("Default", new EffectPassCollection(new List<EffectPass> { new EffectPass("P0") })));
            return new Effect(graphicsDevice, new EffectParameterCollection(parameters), new EffectTechniqueCollection(techniques));
        }

        private struct Statement
        {
            public string Head;
            public string Body;
        }

        /// <summary>
        /// Splits the source at depth 0: a statement ends at ';', or at the '}' closing a block
        /// that follows no '=' (functions, techniques, structs). Annotations between '<' and '>'
        /// before an '=' may hold ';' of their own.
        /// </summary>
        private static IEnumerable<Statement> TopLevelStatements(string source)
        {
            var head = new StringBuilder();
            var body = new StringBuilder();
            int depth = 0, angle = 0;
            bool initialiser = false;
            foreach (char c in source)
            {
                if (depth > 0)
                {
                    if (c == '{')
                        depth++;
                    else if (c == '}')
                        depth--;
                    if (depth > 0)
                    {
                        body.Append(c);
                        continue;
                    }
                    if (!initialiser)
                    {
                        yield return new Statement { Head = head.ToString().Trim(), Body = body.ToString() };
                        head.Clear();
                        body.Clear();
                    }
                    continue;
                }
                if (c == '{')
                    depth = 1;
                else if (c == '<' && !initialiser)
                    angle++;
                else if (c == '>' && angle > 0 && !initialiser)
                    angle--;
                else if (c == ';' && angle == 0)
                {
                    yield return new Statement { Head = head.ToString().Trim(), Body = body.ToString() };
                    head.Clear();
                    body.Clear();
                    initialiser = false;
                }
                else if (angle == 0)
                {
                    head.Append(c);
                    initialiser |= c == '=';
                }
            }
        }

        /// <summary>
        /// The parameters a declaration statement names: type, then names with optional array
        /// size, semantic and initialiser (an initialiser's braces were left out of the statement).
        /// </summary>
        private static IEnumerable<EffectParameter> Declarations(string statement)
        {
            string declaration = Regex.Replace(statement, @":\s*register\s*\([^)]*\)", "").Trim();
            int equals = declaration.IndexOf('=');
            if (declaration.Length == 0 || (equals >= 0 ? declaration.Substring(0, equals) : declaration).IndexOf('(') >= 0)
                yield break;
            for (string bare = null; bare != declaration; )
            {
                bare = declaration;
                declaration = Regex.Replace(declaration, @"\([^()]*\)", "");
            }
            var words = Regex.Match(declaration,
                @"^(?:(?:uniform|extern|shared|const|volatile|row_major|column_major)\s+)*(\w+(?:\s*<[^>]*>)?)\s+(.+)$", RegexOptions.Singleline);
            if (!words.Success || NotParameters.Contains(words.Groups[1].Value) || declaration.StartsWith("static"))
                yield break;
            string type = words.Groups[1].Value;
            foreach (var part in words.Groups[2].Value.Split(','))
            {
                var name = Regex.Match(part.Trim(), @"^([A-Za-z_]\w*)\s*(?:\[\s*(\d+)\s*\])?\s*(?::\s*(\w+))?");
                if (!name.Success)
                    continue;
                int elements = name.Groups[2].Success ? int.Parse(name.Groups[2].Value) : 0;
                yield return new EffectParameter(name.Groups[1].Value, type, name.Groups[3].Success ? name.Groups[3].Value : "", elements);
            }
        }
    }

    public sealed class EffectParameter
    {
        private object value;

        internal EffectParameter(string name, string typeName, string semantic, int elementCount)
        {
            Name = name;
            TypeName = typeName;
            Semantic = semantic;
            var elements = new List<EffectParameter>();
            for (int i = 0; i < elementCount; i++)
                elements.Add(new EffectParameter(name + "[" + i + "]", typeName, "", 0));
            Elements = new EffectParameterCollection(elements);
        }

        public string Name { get; private set; }
        public string Semantic { get; private set; }
        /// <summary>The HLSL type as declared, e.g. float2 or float4x4.</summary>
        internal string TypeName { get; private set; }
        /// <summary>One parameter per array element; empty for a parameter that is not an array.</summary>
        public EffectParameterCollection Elements { get; private set; }
        /// <summary>The value last set, or null.</summary>
        internal object Value { get { return value; } }

        public void SetValue(int value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(float[] value) { this.value = (float[])value.Clone(); }
        public void SetValue(Vector2 value) { this.value = value; }
        public void SetValue(Vector2[] value) { this.value = (Vector2[])value.Clone(); }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Texture value) { this.value = value; }
    }

    public sealed class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        private readonly List<EffectParameter> parameters;

        internal EffectParameterCollection(List<EffectParameter> parameters)
        {
            this.parameters = parameters;
        }

        public int Count { get { return parameters.Count; } }

        /// <summary>The parameter of that name, or null when the effect declares none.</summary>
        public EffectParameter this[string name]
        {
            get { return parameters.FirstOrDefault(p => p.Name == name); }
        }

        public IEnumerator<EffectParameter> GetEnumerator() { return parameters.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique(string name, EffectPassCollection passes)
        {
            Name = name;
            Passes = passes;
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    public sealed class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        private readonly List<EffectTechnique> techniques;

        internal EffectTechniqueCollection(List<EffectTechnique> techniques)
        {
            this.techniques = techniques;
        }

        public int Count { get { return techniques.Count; } }
        public EffectTechnique this[int index] { get { return techniques[index]; } }

        public IEnumerator<EffectTechnique> GetEnumerator() { return techniques.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// A pass's Begin sets no shaders or states here, while XNA's EffectPass.Begin puts that
        /// pass's shaders and states on the device.
        /// </summary>
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly List<EffectPass> passes;

        internal EffectPassCollection(List<EffectPass> passes)
        {
            this.passes = passes;
        }

        public EffectPass this[int index] { get { return passes[index]; } }

        public IEnumerator<EffectPass> GetEnumerator() { return passes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
