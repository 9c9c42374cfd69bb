/*
 * Wraps a last-in, first-out Stack of SurfaceStackEntry. BatchBuildTextFile pushes, DeletePage
 * pops, ViewForm peeks and FreeReference reports the depth.
 */
using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class SurfaceStateStack
    {
        private Stack<SurfaceStackEntry> states;

        internal SurfaceStateStack()
        {
            this.states = new Stack<SurfaceStackEntry>();
        }

        internal int FreeReference
        {

            get
            {
                return this.states.Count;
            }
        }

        internal void BatchBuildTextFile(SurfaceStackEntry state)
        {
            this.states.Push(state);
        }

        /// <summary>
        /// Pop and Peek throw InvalidOperationException on an empty stack, so check FreeReference
        /// first.
        /// </summary>
        internal SurfaceStackEntry DeletePage()
        {
            return this.states.Pop();
        }

        internal SurfaceStackEntry ViewForm()
        {
            return this.states.Peek();
        }
    }
}
