// Stand-in for D3DX's effects (namespace Microsoft.DirectX.Direct3D). FromFile reads the .fx text
// for its top-level parameters (type, name, optional ": Semantic") and its techniques with their
// passes; no shader is compiled. A file whose braces don't balance or that has no technique is a
// compile error. Values set on the effect are remembered per handle so they can be read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
    public enum ShaderFlags { None }
    public enum FX { None }

    /// <summary>
    /// Names a parameter or a technique of one effect.
    /// </summary>
    public class EffectHandle
    {
        internal readonly string Name, Semantic;
        internal readonly int Passes;

        internal EffectHandle(string name, string semantic, int passes)
        {
            Name = name;
            Semantic = semantic;
            Passes = passes;
        }
    }

    public struct EffectDescription
    {
        public int Parameters, Techniques;
    }

    public struct ParameterDescription
    {
        public string Name, Semantic;
    }

    public class Effect
    {
        private readonly List<EffectHandle> parameters = new List<EffectHandle>();
        private readonly List<EffectHandle> techniques = new List<EffectHandle>();
        private readonly Dictionary<EffectHandle, object> values = new Dictionary<EffectHandle, object>();
        private int passCount = -1;

        public EffectHandle Technique;

        /// <summary>
        /// Reads the effect; a compile error comes back as text in compilationErrors ("" when
        /// there is none) and gives no effect.
        /// </summary>
        public static Effect FromFile(Device device, string sourceDataFile, object preprocessorDefines, object includeFile, string skipConstants, ShaderFlags flags, object pool, out string compilationErrors)
        {
            Effect effect = new Effect();
            compilationErrors = effect.Parse(File.ReadAllText(sourceDataFile));
            if (compilationErrors != "")
            {
                compilationErrors = sourceDataFile + ": " + compilationErrors;
                return null;
            }
            return effect;
        }

        /// <summary>
        /// Reads the effect; a compile error throws.
        /// </summary>
        public static Effect FromFile(Device device, string sourceDataFile, object includeFile, string skipConstants, ShaderFlags flags, object pool)
        {
            string errors;
            Effect effect = FromFile(device, sourceDataFile, null, includeFile, skipConstants, flags, pool, out errors);
            if (effect == null)
                throw new DirectXException(errors);
            return effect;
        }

        /// <summary>
        /// Walks the top-level statements: a technique with its passes, a function or a struct
        /// (skipped), or a parameter declaration. Returns the error text, or "".
        /// </summary>
        private string Parse(string text)
        {
            // Comments and preprocessor lines are not declarations.
            text = Regex.Replace(text, @"//[^\n]*|/\*.*?\*/|^[ \t]*#[^\n]*", " ", RegexOptions.Singleline | RegexOptions.Multiline);
            MatchCollection tokens = Regex.Matches(text, @"""[^""]*""|\w+|\S");
            int depth = 0;
            foreach (Match token in tokens)
                depth += token.Value == "{" ? 1 : token.Value == "}" ? -1 : 0;
            if (depth != 0)
                return "the braces do not balance";
            for (int i = 0; i < tokens.Count; )
            {
                List<string> head = new List<string>();
                while (i < tokens.Count && tokens[i].Value != ";" && tokens[i].Value != "{" && tokens[i].Value != "=" && tokens[i].Value != "<")
                    head.Add(tokens[i++].Value);
                bool function = head.Contains("("), technique = head.Count > 0 && head[0].StartsWith("technique");
                int passes = 0;
                for (depth = 0; i < tokens.Count; i++)
                {
                    string token = tokens[i].Value;
                    if (depth == 1 && token == "pass")
                        passes++;
                    // Annotations open with < and close with >; in a function body those compare.
                    depth += token == "{" || (token == "<" && !function) ? 1 : token == "}" || (token == ">" && !function) ? -1 : 0;
                    if (depth == 0 && (token == ";" || (token == "}" && (technique || function))))
                        break;
                }
                i++;
                head.RemoveAll(word => word == "uniform" || word == "static" || word == "shared" || word == "const" || word == "extern");
                if (function || head.Count < 2 || head[0] == "struct")
                    continue;
                int colon = head.IndexOf(":");
                if (technique)
                    techniques.Add(new EffectHandle(head[1], null, passes));
                else
                    parameters.Add(new EffectHandle(head[1], colon > 0 && colon + 1 < head.Count ? head[colon + 1] : null, 0));
            }
            return techniques.Count == 0 ? "the effect has no technique" : "";
        }

        public EffectHandle GetTechnique(int index)
        {
            return index < techniques.Count ? techniques[index] : null;
        }

        public EffectHandle GetTechnique(string name)
        {
            return techniques.Find(t => t.Name == name);
        }

        public EffectHandle GetParameter(EffectHandle parameter, string name)
        {
            return parameters.Find(p => p.Name == name);
        }

        public EffectHandle GetParameter(EffectHandle parameter, int index)
        {
            return index < parameters.Count ? parameters[index] : null;
        }

        public EffectHandle GetParameterBySemantic(EffectHandle parameter, string semantic)
        {
            return parameters.Find(p => string.Equals(p.Semantic, semantic, StringComparison.OrdinalIgnoreCase));
        }

        public EffectDescription Description
        {
            get { return new EffectDescription { Parameters = parameters.Count, Techniques = techniques.Count }; }
        }

        public ParameterDescription GetParameterDescription(EffectHandle parameter)
        {
            return new ParameterDescription { Name = parameter.Name, Semantic = parameter.Semantic };
        }

        /// <summary>
        /// Starts the active technique and returns its number of passes.
        /// </summary>
        public int Begin(FX flags)
        {
            if (Technique == null)
                throw new DirectXException("no technique is set");
            return passCount = Technique.Passes;
        }

        public void BeginPass(int pass)
        {
            if (pass < 0 || pass >= passCount)
                throw new DirectXException("pass " + pass + " is outside the technique begun");
        }

        public void EndPass() { }

        public void End()
        {
            passCount = -1;
        }

        public void CommitChanges() { }

        public void SetValue(EffectHandle parameter, object value)
        {
            values[parameter] = value;
        }

        /// <summary>
        /// The value last set on the parameter, or null.
        /// </summary>
        public object GetValue(EffectHandle parameter)
        {
            object value;
            values.TryGetValue(parameter, out value);
            return value;
        }
    }
}
