/*
 * Declares an internal attribute whose constructor accepts a version string but stores nothing.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string version)
        {
        }
    }
}
