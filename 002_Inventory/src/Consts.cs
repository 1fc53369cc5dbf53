/*
 * Shared callback delegates for reader state and tag lists, and enums for the tag data mode, list
 * kinds and tag usage type. TypeUsage values carry Description attributes that GetDescription
 * returns as display text.
 */
using AsyncData;
using Inventory.Lanrovo;
using Inventory.Db;
using Inventory.Db.ThreadWorker;
using Inventory.Settings;
using System.Collections.Generic;

namespace Inventory
{
    public delegate void IsReaderOpenCallback(bool isReaderOpened);
    public delegate void ReadTagsCallback(List<TagInfo> tags);
    public enum DmMode
    {
        Sn, FullDm, ShortDm, SpecDm
    }
    public enum ListTypes
    {
        FullList, SearchList, OrderList, PlacesList
    }
    public enum TypeUsage
    {
        [System.ComponentModel.Description("Новое поступление")]
        New,
        [System.ComponentModel.Description("Книга")]
        Book,
        [System.ComponentModel.Description("В обработке")]
        Loading,
        /// <summary>
        /// Deleted is fixed at 7, so UserCard is 8. DMParse casts the upper four bits of a tag's
        /// first byte straight to this enum, and WriteDmData shifts it back, so these numbers must
        /// stay as they are.
        /// </summary>
        [System.ComponentModel.Description("Списано")]
        Deleted = 7,
        [System.ComponentModel.Description("Читательский билет")]
        UserCard
    }
}
