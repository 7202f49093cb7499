// Stand-in for XNA 3.1's effects. It compiles nothing and draws nothing: an effect keeps its
// source, reads its technique and pass names from it, takes only its own techniques as current,
// and keeps the last value set on each parameter. Only the members the demo calls.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum CompilerOptions { None }

    public enum TargetPlatform { Windows }

    public struct CompilerMacro
    {
    }

    public abstract class CompilerIncludeHandler
    {
    }

    public class EffectPool
    {
    }

    public struct CompiledEffect
    {
        private readonly string source;

        internal CompiledEffect(string source)
        {
            this.source = source;
        }

        public byte[] GetEffectCode()
        {
            return Encoding.UTF8.GetBytes(source);
        }
    }

    public class Effect
    {
        private static readonly Regex technique = new Regex(@"\btechnique\s+(\w+)");
        private static readonly Regex pass = new Regex(@"\bpass\s+\w+");

        public Effect(GraphicsDevice graphicsDevice, byte[] effectCode, CompilerOptions options, EffectPool pool)
        {
            string source = Encoding.UTF8.GetString(effectCode);
            MatchCollection techniques = technique.Matches(source);
            for (int i = 0; i < techniques.Count; i++)
            {
                int end = i + 1 < techniques.Count ? techniques[i + 1].Index : source.Length;
                // Passes are counted by matching "pass" and a name in the text up to the next
                // technique, without compiling it, so a match inside a comment or a string counts
                // too.
                int passes = pass.Matches(source.Substring(techniques[i].Index, end - techniques[i].Index)).Count;
                Techniques[techniques[i].Groups[1].Value] = new EffectTechnique(passes);
            }
            CurrentTechnique = Techniques[techniques[0].Groups[1].Value];
        }

        public Dictionary<string, EffectTechnique> Techniques { get; } = new Dictionary<string, EffectTechnique>();

        private EffectTechnique currentTechnique;

        /// <summary>
        /// Only one of this effect's own techniques can be made current; another effect's is
        /// refused.
        /// </summary>
        public EffectTechnique CurrentTechnique
        {
            get { return currentTechnique; }
            set
            {
                if (!Techniques.ContainsValue(value))
                {
                    throw new InvalidOperationException("The technique belongs to another effect.");
                }
                currentTechnique = value;
            }
        }

        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();

        public static CompiledEffect CompileEffectFromSource(string effectFileSource, CompilerMacro[] preprocessorDefines, CompilerIncludeHandler includeHandler, CompilerOptions options, TargetPlatform platform)
        {
            // Compiles nothing: the returned code is the source text itself, which the Effect
            // constructor parses again, while XNA compiles the HLSL here.
            return new CompiledEffect(effectFileSource);
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(int passes)
        {
            Passes = new EffectPass[passes];
            for (int i = 0; i < passes; i++)
            {
                Passes[i] = new EffectPass();
            }
        }

        public EffectPass[] Passes { get; }
    }

    public class EffectPass
    {
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                // An unknown name adds a new parameter in this stub, whereas XNA returns null for
                // a name the effect does not declare.
                if (!parameters.TryGetValue(name, out EffectParameter parameter))
                {
                    parameter = new EffectParameter();
                    parameters.Add(name, parameter);
                }
                return parameter;
            }
        }
    }

    public class EffectParameter
    {
        private object value;

        public void SetValue(Matrix value) { this.value = value; }

        public void SetValue(Vector3 value) { this.value = value; }

        public void SetValue(Vector4 value) { this.value = value; }

        public void SetValue(int value) { this.value = value; }

        public void SetValue(float value) { this.value = value; }

        public void SetValue(Texture2D value) { this.value = value; }
    }
}
