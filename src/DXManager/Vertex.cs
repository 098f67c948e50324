/*
 * Defines a 28-byte vertex laid out as position, Rhw, a 32-bit colour and texture coordinates. The
 * bytes r, g, b and a overlay the four bytes of Color.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenvatro.DXManager
{
    [StructLayout(LayoutKind.Explicit)]
    public struct Vertex
    {
        [FieldOffset(0)]
        public Single X;
        [FieldOffset(4)]
        public Single Y;
        [FieldOffset(8)]
        public Single Z;
        [FieldOffset(12)]
        public Single Rhw;
        [FieldOffset(16)]
        public Int32 Color;
        [FieldOffset(20)]
        public Single Tu;
        [FieldOffset(24)]
        public Single Tv;
        [FieldOffset(16)]
        public Byte r;
        [FieldOffset(17)]
        public Byte g;
        [FieldOffset(18)]
        public Byte b;
        [FieldOffset(19)]
        public Byte a;

        /// <summary>
        /// Color is assigned after the overlapping bytes are zeroed, so the bytes end up holding
        /// Color's value. Rhw is always 1.
        /// </summary>
        public Vertex(Single X, Single Y, Single Z, Int32 Color, Single Tu, Single Tv)
        {
            this.X = X; this.Y = Y; this.Z = Z; this.Rhw = 1.0f;
            this.Tu = Tu; this.Tv = Tv; this.a = this.r = this.g = this.b = 0;
            this.Color = Color;
        }
    }
}
