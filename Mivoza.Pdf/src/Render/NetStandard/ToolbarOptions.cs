using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Last-in, first-out store of group states, so nested groups are restored in reverse order of
    /// saving.
    /// </summary>
    internal class ToolbarOptions
    {
        private Stack<ConnectionDictionary> states;

        internal ToolbarOptions()
        {
            this.states = new Stack<ConnectionDictionary>();
        }

        internal int FreeReference
        {

            get
            {
                return this.states.Count;
            }
        }

        internal void BatchBuildTextFile(ConnectionDictionary state)
        {
            this.states.Push(state);
        }

        /// <summary>
        /// Pop and Peek throw on an empty stack, so check FreeReference first when the count may be
        /// zero.
        /// </summary>
        internal ConnectionDictionary DeletePage()
        {
            return this.states.Pop();
        }

        internal ConnectionDictionary ViewForm()
        {
            return this.states.Peek();
        }
    }
}
