/*
 * Fixes a set of Direct3D 9 blend presets, each holding a destination factor, a source factor and
 * a blend operation. The constructor is private, so these six static instances are the only
 * BlendMode values.
 */
using SharpDX.Direct3D9;

namespace Zenvatro.DXManager
{
    public class BlendMode
    {
        /// <summary>通常</summary>
        public static readonly BlendMode Nomal = new BlendMode(Blend.InverseSourceAlpha, Blend.SourceAlpha, BlendOperation.Add);
        /// <summary>加算</summary>
        public static readonly BlendMode Add = new BlendMode(Blend.One, Blend.SourceAlpha, BlendOperation.Add);
        /// <summary>減算１</summary>
        public static readonly BlendMode Subtruct1 = new BlendMode(Blend.One, Blend.SourceAlpha, BlendOperation.ReverseSubtract);
        /// <summary>減算２</summary>
        public static readonly BlendMode Subtruct2 = new BlendMode(Blend.One, Blend.SourceAlpha, BlendOperation.Subtract);
        /// <summary>明るい</summary>
        public static readonly BlendMode Lighter = new BlendMode(Blend.One, Blend.SourceAlpha, BlendOperation.Maximum);
        /// <summary>暗い</summary>
        public static readonly BlendMode Darker = new BlendMode(Blend.One, Blend.SourceAlpha, BlendOperation.Minimum);

        internal Blend Destination;
        internal Blend Source;
        internal BlendOperation Operation;

        /// <summary>
        /// The parameter order is destination first, then source. For example, Nomal has source
        /// SourceAlpha, destination InverseSourceAlpha and operation Add, which gives src*alpha +
        /// dst*(1-alpha).
        /// </summary>
        private BlendMode(Blend Destination, Blend Source, BlendOperation Operation)
        {
            this.Destination = Destination;
            this.Source = Source;
            this.Operation = Operation;
        }
    }
}
