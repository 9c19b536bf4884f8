// Stand-in for XNA Framework 3.1: GameComponentCollection, the game's components in the order they were added.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        /// <summary>Told of each component added, so the game can initialize it.</summary>
        internal Action<IGameComponent> Added;

        protected override void InsertItem(int index, IGameComponent item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (Contains(item))
                throw new ArgumentException("The component is already in the collection.", "item");
            base.InsertItem(index, item);
            if (Added != null)
                Added(item);
        }

        protected override void SetItem(int index, IGameComponent item)
        {
            throw new NotSupportedException("Components are added and removed, not replaced.");
        }
    }
}
