/*
 * Represents a 2D affine transform as a 3x2 matrix that acts on row vectors [x y 1]. The third row
 * is the translation, and the third column is implied to be (0,0,1). Rotate, Translate and Scale
 * each multiply the current matrix on the right, so each new step applies after the ones already
 * in it. VectorTransform applies the matrix in place to the shared static target array. The static
 * _i scratch value is shared by every instance.
 */
using System;

namespace Zenvatro.DXManager
{
    /// <summary>
    /// 3行×２列の行列を表します。
    /// <para>登録・変換の際の行列の操作に使うことができます。</para>
    /// </summary>
    public struct Matrix3
    {
        /// <summary>
        /// This must be assigned before VectorTransform runs, because that method reads its Length
        /// and writes back to its elements.
        /// </summary>
        internal static Vertex[] target;
        /// <summary>
        /// Matrix[1,1]
        /// </summary>
        public Single R1C1;
        /// <summary>
        /// Matrix[1,2]
        /// </summary>
        public Single R1C2;
        /// <summary>
        /// Matrix[2,1]
        /// </summary>
        public Single R2C1;
        /// <summary>
        /// Matrix[2,2]
        /// </summary>
        public Single R2C2;
        /// <summary>
        /// Matrix[3,1]
        /// </summary>
        public Single R3C1;
        /// <summary>
        /// Matrix[3,2]
        /// </summary>
        public Single R3C2;

        /// <summary>
        /// Holds the new first-column value so the original R?C1 can still be read when computing
        /// R?C2.
        /// </summary>
        private static Single _i;

        #region Constructor

        /// <summary>
        /// 3行×２列の行列のインスタンスを生成します。
        /// </summary>
        public Matrix3(Single R1C1, Single R1C2, Single R2C1, Single R2C2, Single R3C1, Single R3C2)
        {
            this.R1C1 = R1C1; this.R2C1 = R2C1; this.R3C1 = R3C1;
            this.R1C2 = R1C2; this.R2C2 = R2C2; this.R3C2 = R3C2;
        }

        #endregion

        #region Methods

        /// <summary>
        /// 値を初期化します。
        /// </summary>
        public void Initialize()
        {
            this.R1C1 = 1.0f; this.R2C1 = 0.0f; this.R3C1 = 0.0f;
            this.R1C2 = 0.0f; this.R2C2 = 1.0f; this.R3C2 = 0.0f;
        }


        /// <summary>
        /// 回転させます
        /// </summary>
        /// <param name="radian">ラジアン値</param>
        public void Rotate(Single radian)
        {
            // This is the same as this = this * Rotation(radian), applied row by row.
            Single cos = (Single)Math.Cos(radian);
            Single sin = (Single)Math.Sin(radian);
            _i = R1C1 * cos + R1C2 * -sin;
            this.R1C2 = R1C1 * sin + R1C2 * cos;
            this.R1C1 = _i;
            _i = R2C1 * cos + R2C2 * -sin;
            this.R2C2 = R2C1 * sin + R2C2 * cos;
            this.R2C1 = _i;
            _i = R3C1 * cos + R3C2 * -sin;
            this.R3C2 = R3C1 * sin + R3C2 * cos;
            this.R3C1 = _i;
        }
        /// <summary>
        /// 移動させます
        /// </summary>
        public void Translate(Single x, Single y)
        {
            // Adding to the third row is the same as right-multiplying by Translation(x, y). The
            // shift happens after any earlier rotation or scale.
            this.R3C1 += x;
            this.R3C2 += y;
        }
        /// <summary>
        /// 拡縮させます
        /// </summary>
        public void Scale(Single x, Single y)
        {
            // This multiplies the first column by x and the second by y, the same as this *
            // Scaling(x, y). Any translation already present is scaled too.
            this.R1C1 *= x;
            this.R2C1 *= x;
            this.R3C1 *= x;
            this.R1C2 *= y;
            this.R2C2 *= y;
            this.R3C2 *= y;
        }

        /// <summary>
        /// 指定した解像度を新しい解像度に調整する行列を設定します。
        /// </summary>
        public void SetScreenCorrect(Int32 fromWidth, Int32 fromHeight, Int32 toWidth, Int32 toHeight, out Single XOffset, out Single YOffset)
        {
            // The aspect ratios are compared with exact float equality.
            Single fromD = (Single)fromWidth / (Single)fromHeight;
            Single toD = (Single)toWidth / (Single)toHeight;
            this.Initialize();
            if (toD == fromD)
            {
                Single s = toHeight / (Single)fromHeight;
                this.Scale(s, s);
                XOffset = 0;
                YOffset = 0;
                return;
            }
            // Example: from 800x600 (1.33) to 1920x1080 (1.78) takes this branch. s = 1080/600 =
            // 1.8, and XOffset = (1920 - 800*1.8)/2 = 240, which centres the image horizontally.
            if (toD > fromD)
            {
                Single s = toHeight / (Single)fromHeight;
                this.Scale(s, s);
                XOffset = (toWidth - fromWidth * s) / 2;
                this.Translate(XOffset, 0);
                YOffset = 0;
                return;
            }
            else
            {
                // When the target is narrower, the scale comes from the width and the leftover
                // height is split evenly above and below.
                Single s = toWidth / (Single)fromWidth;
                this.Scale(s, s);
                YOffset = (toHeight - fromHeight * s) / 2;
                this.Translate(0, YOffset);
                XOffset = 0;
                return;
            }
        }

        /// <summary>
        /// この行列と指定した行列との積を算出し、結果をこの行列に格納します。
        /// </summary>
        public void MultiplyTo(Matrix3 target)
        {
            // Computes this = this * target. The translation row also adds target's translation.
            _i = R1C1 * target.R1C1 + R1C2 * target.R2C1;
            this.R1C2 = R1C1 * target.R1C2 + R1C2 * target.R2C2;
            this.R1C1 = _i;
            _i = R2C1 * target.R1C1 + R2C2 * target.R2C1;
            this.R2C2 = R2C1 * target.R1C2 + R2C2 * target.R2C2;
            this.R2C1 = _i;
            _i = R3C1 * target.R1C1 + R3C2 * target.R2C1 + target.R3C1;
            this.R3C2 = R3C1 * target.R1C2 + R3C2 * target.R2C2 + target.R3C2;
            this.R3C1 = _i;
        }

        /// <summary>
        /// 二つの行列の積を算出し、結果をこの行列に格納します。
        /// </summary>
        public void Multiply(Matrix3 left, Matrix3 right)
        {
            // Matrix3 is a struct, so left and right are copies. A call such as m.Multiply(m, x)
            // still reads the original values while this is being overwritten.
            this.R1C1 = left.R1C1 * right.R1C1 + left.R1C2 * right.R2C1;
            this.R1C2 = left.R1C1 * right.R1C2 + left.R1C2 * right.R2C2;
            this.R2C1 = left.R2C1 * right.R1C1 + left.R2C2 * right.R2C1;
            this.R2C2 = left.R2C1 * right.R1C2 + left.R2C2 * right.R2C2;
            this.R3C1 = left.R3C1 * right.R1C1 + left.R3C2 * right.R2C1 + right.R3C1;
            this.R3C2 = left.R3C1 * right.R1C2 + left.R3C2 * right.R2C2 + right.R3C2;
        }

        /// <summary>
        /// この行列を表す文字列を返します。
        /// </summary>
        public override string ToString()
        {
            // Prints the full 3x3 form, filling in the implied third column as 0, 0, 1.
            return string.Format(
                "[{0,6:F3} {1,6:F3} {2,6:F3}]\n[{3,6:F3} {4,6:F3} {5,6:F3}]\n[{6,6:F3} {7,6:F3} {8,6:F3}]",
                R1C1, R1C2, 0.0f,
                R2C1, R2C2, 0.0f,
                R3C1, R3C2, 1.0f);
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        /// 対象のオブジェクトが、この行列と同じ行列であるかどうかを比較し、その結果を返します。
        /// </summary>
        public override bool Equals(object obj)
        {
            // Anything that is not a boxed Matrix3, including null, compares unequal.
            if (!(obj is Matrix3))
                return false;

            return this.Equals((Matrix3)obj);
        }

        /// <summary>
        /// 対象の行列が、この行列と同じ行列であるかどうかを比較し、その結果を返します
        /// </summary>
        public Boolean Equals(Matrix3 obj)
        {
            // All six elements are compared exactly as floats.
            return this.R1C1 == obj.R1C1 && this.R1C2 == obj.R1C2 && this.R2C1 == obj.R2C1 && this.R2C2 == obj.R2C2 && this.R3C1 == obj.R3C1 && this.R3C2 == obj.R3C2;
        }

        /// <summary>
        /// この行列のハッシュ値を返します。
        /// </summary>
        public override int GetHashCode()
        {
            // Only the diagonal elements feed the hash. Matrices that differ only elsewhere share
            // a hash, which equality still tells apart.
            return this.R1C1.GetHashCode() ^ this.R2C2.GetHashCode();
        }

        #endregion

        #region Static

        /// <summary>
        /// 単位行列を作成します。
        /// </summary>
        public static Matrix3 Identity()
        {
            return new Matrix3(1, 0, 0, 1, 0, 0);
        }

        /// <summary>
        /// 回転行列を作成します。
        /// </summary>
        public static Matrix3 Rotation(Single radian)
        {
            Single cos = (Single)Math.Cos(radian);
            Single sin = (Single)Math.Sin(radian);
            // With row vectors, (1,0) maps to (cos, sin), which is a counterclockwise turn when y
            // points up.
            return new Matrix3(cos, sin, -sin, cos, 0, 0);
        }

        /// <summary>
        /// 平行移動行列を作成します。
        /// </summary>
        public static Matrix3 Translation(Single x, Single y)
        {
            return new Matrix3(1, 0, 0, 1, x, y);
        }

        /// <summary>
        /// 拡縮行列を作成します。
        /// </summary>
        public static Matrix3 Scaling(Single x, Single y)
        {
            return new Matrix3(x, 0, 0, y, 0, 0);
        }

        /// <summary>
        /// 二つの行列の積を演算します。
        /// </summary>
        public static Matrix3 operator *(Matrix3 left, Matrix3 right)
        {
            // This is the same product as Multiply, but it returns a new value instead of writing
            // into an existing one.
            return new Matrix3(left.R1C1 * right.R1C1 + left.R1C2 * right.R2C1, left.R1C1 * right.R1C2 + left.R1C2 * right.R2C2, left.R2C1 * right.R1C1 + left.R2C2 * right.R2C1, left.R2C1 * right.R1C2 + left.R2C2 * right.R2C2, left.R3C1 * right.R1C1 + left.R3C2 * right.R2C1 + right.R3C1, left.R3C1 * right.R1C2 + left.R3C2 * right.R2C2 + right.R3C2);
        }
        /// <summary>
        /// 保持している座標にこの行列の値を乗算します。
        /// </summary>
        internal void VectorTransform()
        {
            for (Int32 i = 0; i < target.Length; i++)
            {
                // Computes x' = x*R1C1 + y*R2C1 + R3C1 and y' = x*R1C2 + y*R2C2 + R3C2. The new X
                // is held in _i until Y has been computed from the old X.
                _i = target[i].X * R1C1 + target[i].Y * R2C1 + R3C1;
                target[i].Y = target[i].X * R1C2 + target[i].Y * R2C2 + R3C2;
                target[i].X = _i;
            }
        }
        #endregion
    }
}
