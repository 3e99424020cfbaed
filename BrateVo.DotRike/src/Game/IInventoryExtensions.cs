/*
 * Looks up an inventory item from a raw value by first wrapping that value in its alias type.
 */
using System;

using WelneLio.Inventories;


using GeneratedCommon;



namespace BrateVo.DotRike.Game
{
    public static class IInventoryExtensions
    {

        //GeneratedCommon に 依存してるので場所いる
        public static TAlias GetItemByAliased<TAlias, TValue>(this IInventory<TAlias> inventory, TValue id)
            where TAlias : IIdentifiable, ITypeAlias<TValue>
        {
            // Needs a public TAlias constructor that takes the value. Activator throws when there
            // is none.
            var alias = (TAlias)Activator.CreateInstance(typeof(TAlias), id);
            return inventory.GetItem(alias.Id);
        }
    }
}
