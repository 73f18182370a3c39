// Stand-in for XNA's Microsoft.Xna.Framework.Vector3 (as the phone's accelerometer reports it); the
// namespace Microsoft.Xna.Framework.Media holds no type the app uses.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{{X:{0} Y:{1} Z:{2}}}", X, Y, Z);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// Marks the namespace, which the app imports without using a type from it.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
