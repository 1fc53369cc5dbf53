/*
 * Keeps the session's tags in a list keyed by case-insensitive Id and merges incoming tag data
 * into the stored entry. Callers always get back the stored instance, so later updates reach that
 * same object. SetTagNameByTag builds on GetOrCreateTagByData to fill in the name and place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventory
{
    public class TagsStorage
    {
        private readonly List<TagInfo> _tags;

        public TagsStorage()
        {
            _tags = new List<TagInfo>();
        }

        public void Clear()
        {
            _tags.Clear();
        }

        public TagInfo GetOrCreateTagByData(TagInfo tag)
        {
            if (tag == null) throw new ArgumentNullException(nameof(tag));

            // This is a linear search, and "abc" matches "ABC".
            var foundedTag = _tags.FirstOrDefault(x => string.Equals(x.Id, tag.Id, StringComparison.OrdinalIgnoreCase));

            if (foundedTag != null)
            {
                // Only an entry with a temporary Id takes the incoming identity fields; afterwards
                // its Id may differ from the one it was found by.
                if (foundedTag.IsTempId)
                {
                    foundedTag.Sn = tag.Sn;
                    foundedTag.Dm = tag.Dm;
                    foundedTag.IsDmUsed = tag.IsDmUsed;
                    foundedTag.IsTempId = tag.IsTempId;
                }

                // EAS state and the change flags are always overwritten with the incoming values.
                foundedTag.Eas = tag.Eas;
                foundedTag.EasWasChanged = tag.EasWasChanged;
                foundedTag.DmWasChanged = tag.DmWasChanged;

                // A stored name is kept; the incoming name only fills an empty one.
                if (string.IsNullOrEmpty(foundedTag.RealName) && !string.IsNullOrEmpty(tag.RealName))
                    foundedTag.Name = tag.RealName;

                return foundedTag;
            }

            // The incoming object itself is stored, not a copy.
            _tags.Add(tag);
            return tag;
        }

        public TagInfo SetTagNameByTag(TagInfo tag, bool isUnknown = false)
        {
            var foundedTag = GetOrCreateTagByData(tag);

            // A non-empty incoming name wins; otherwise an empty stored name becomes the unknown
            // marker when isUnknown is true, or stays "".
            if (tag.RealName != "")
                foundedTag.RealName = tag.RealName;
            else
            {
                if (string.IsNullOrEmpty(foundedTag.RealName))
                    foundedTag.Name = isUnknown ? "Неизвестная книга" : "";
            }

            // An empty incoming place leaves the stored place untouched.
            if (tag.Place != "")
                foundedTag.Place = tag.Place;

            // Reassigning the same value raises PropertyChanged for Name so bound rows refresh.
            foundedTag.Name = foundedTag.RealName;

            return foundedTag;
        }
    }
}
