/*
 * Declares a group with an integer Id that can add, load and clear a list of Guid items.
 */
using System;
using System.Collections.Generic;

namespace valleNia
{

    public interface IProjectGroup
    {
        int Id { get; set; }
        void Clear(bool itemsOnly);
        void AddItems(List<Guid> items, bool clearExisting);
        List<Guid> LoadItems();
    }

}
