/*
 * Keeps a set of IArea objects indexed three ways: by grid cell parsed from the area's address, by
 * ID, and by repeat index. Add parses the address, writes ROW and COLUMN back onto the area and
 * files it in all three indexes. Remove and RemoveByRepeatIndex undo those entries. The ID and
 * repeat-index indexes are dictionaries whose values are always null, used as sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace LorriNor
{
    /// <summary>
    /// All three maps must be updated together; adding or removing an area outside Add and Remove
    /// would leave the indexes out of step.
    /// </summary>
    class Model
    {
        /// <summary>
        /// Row number to column number to the area at that cell.
        /// </summary>
        private Dictionary<int, Dictionary<int, IArea>> m_datum = 
            new Dictionary<int, Dictionary<int, IArea>>();

        /// <summary>
        /// Area ID to the set of areas with that ID; one ID can span many cells.
        /// </summary>
        private Dictionary<String, Dictionary<IArea, IArea>> m_indexedById = 
            new Dictionary<string, Dictionary<IArea, IArea>>();

        /// <summary>
        /// Repeat index to the set of areas carrying it.
        /// </summary>
        private Dictionary<int, Dictionary<IArea, IArea>> m_indexedByRepeatIndex =
            new Dictionary<int, Dictionary<IArea, IArea>>();

        /// <summary>
        /// Skips the first character, then reads digits for the row and, after one more separator
        /// character, digits for the column. For "R12C3" the first loop stops at index 3 ('C'),
        /// giving row "12"; the second runs to the end, giving column "3". Text after the column
        /// digits is ignored; a missing number makes int.Parse throw FormatException.
        /// </summary>
        private RC getRcFromAddress(String address)
        {
            //first, seperate row from column
            int breakIdx;
            for (breakIdx = 1; breakIdx < address.Length; breakIdx++)
            {
                if (!char.IsDigit(address[breakIdx]))
                {
                    break;
                }
            }

            int endIdx;
            for (endIdx = breakIdx + 1; endIdx < address.Length; endIdx++)
            {
                if (!char.IsDigit(address[endIdx]))
                {
                    break;
                }
            }

            // The column substring starts one past breakIdx to skip the separator character.
            return new RC { 
                m_row = int.Parse(address.Substring(1, breakIdx-1)), 
                m_column =  int.Parse(address.Substring(breakIdx+1, endIdx-breakIdx-1))
            };
    
        }

        /// <summary>
        /// Parses the address, writes the parsed row and column back onto the area, then files it
        /// in all three indexes.
        /// </summary>
        public void Add(IArea area) {
            RC address = getRcFromAddress(area.ADDRESS);
            area.ROW = address.m_row;
            area.COLUMN = address.m_column;
            if (!m_datum.ContainsKey(address.m_row))
            {
                m_datum[address.m_row] = new Dictionary<int, IArea>();
            }
            // Assigning replaces any area already held at that cell in the grid map.
            m_datum[address.m_row][address.m_column] = area;

            //add to index by ID
            if (!m_indexedById.ContainsKey(area.ID))
            {
                m_indexedById[area.ID] = new Dictionary<IArea, IArea>();
            }

            // Dictionary.Add throws ArgumentException if the same area is already filed under this
            // ID, so adding one area twice fails here after the grid entry has been written.
            m_indexedById[area.ID].Add(area, null);

            if (!m_indexedByRepeatIndex.ContainsKey(area.REPEATINDEX))
            {
                m_indexedByRepeatIndex[area.REPEATINDEX] = new Dictionary<IArea, IArea>();
            }

            m_indexedByRepeatIndex[area.REPEATINDEX].Add(area, null);

        }

        /// <summary>
        /// Adds the areas in list order; a failure stops the loop and leaves earlier areas added.
        /// </summary>
        public void Add(List<IArea> areas)
        {
            foreach (IArea area in areas)
            {
                this.Add(area);
            }
        }

        /// <summary>
        /// Looks up the cell from the address again rather than from ROW and COLUMN, and clears
        /// whatever area that cell holds; emptied inner dictionaries are left in place.
        /// </summary>
        public void Remove(IArea area)
        {
            RC address = getRcFromAddress(area.ADDRESS);
            if (m_datum.ContainsKey(address.m_row) && m_datum[address.m_row] != null)
            {
                m_datum[address.m_row].Remove(address.m_column);
            }

            if (m_indexedById.ContainsKey(area.ID) && m_indexedById[area.ID] != null)
            {
                m_indexedById[area.ID].Remove(area);
            }

            if (m_indexedByRepeatIndex.ContainsKey(area.REPEATINDEX) && m_indexedByRepeatIndex[area.REPEATINDEX] != null)
            {
                m_indexedByRepeatIndex[area.REPEATINDEX].Remove(area);
            }
        }

        public void RemoveByRepeatIndex(int i)
        {
            // Reason why we need these? Performance.
            // Remove() does work of find row/column in m_datum via a lookup.
            // For the rest, it does a lookup per field name.
            Dictionary<IArea, IArea> dict = GetByRepeatIndexRaw(i);
            if (dict == null)
            {
                return;
            }
            // Keys are copied out first because Remove deletes from this same dictionary, and
            // changing a Dictionary while enumerating it throws InvalidOperationException.
            ArrayList areaArray = new ArrayList();
            foreach (KeyValuePair<IArea, IArea> kvp in dict)
            {
                areaArray.Add(kvp.Key);
            }
            for (int j = 0; j < areaArray.Count; j++)
            {
                this.Remove((IArea)areaArray[j]);
            }
            // Drops the now empty set so later lookups for this index return null.
            m_indexedByRepeatIndex.Remove(i);
        }

        /// <summary>
        /// Returns null when either the row or the column has no entry.
        /// </summary>
        public IArea Get(int row, int column) {
            Dictionary<int, IArea> columns;
            if (!m_datum.TryGetValue(row, out columns))
            {
                return null;
            }
            IArea ret = null;
            columns.TryGetValue(column, out ret);
            return ret;
        }

        public IArea GetByAddress(String address)
        {
            RC rc = getRcFromAddress(address);
            return this.Get(rc.m_row, rc.m_column);
        }

        /// <summary>
        /// Returns the live internal set when the ID is known, so a caller changing it changes the
        /// index; an unknown ID yields a new empty set instead of null.
        /// </summary>
        public Dictionary<IArea, IArea> GetById(String id)
        {
            Dictionary<IArea, IArea> retVal = this.GetByIdRaw(id);
            if (retVal != null)
            {
                return retVal;
            }

            return new Dictionary<IArea, IArea>();
        }

        /// <summary>
        /// Unlike GetById, returns null for an unknown ID.
        /// </summary>
        private Dictionary<IArea, IArea> GetByIdRaw(String id)
        {
            Dictionary<IArea, IArea> retVal = null;        
            m_indexedById.TryGetValue(id, out retVal);
            return retVal;
        }

        /// <summary>
        /// Same contract as GetById: the live set if present, otherwise a new empty one.
        /// </summary>
        public Dictionary<IArea, IArea> GetByRepeatIndex(int i)
        {
            Dictionary<IArea, IArea> retVal = this.GetByRepeatIndexRaw(i);
            if (retVal != null)
            {
                return retVal;
            }

            return new Dictionary<IArea, IArea>();
        }

        private Dictionary<IArea, IArea> GetByRepeatIndexRaw(int i)
        {
            Dictionary<IArea, IArea> retVal = null;
            m_indexedByRepeatIndex.TryGetValue(i, out retVal);

            return retVal;
        }

        /// <summary>
        /// Calls the action once per cell in the grid map; the action must not add or remove areas,
        /// since the dictionaries are being enumerated.
        /// </summary>
        public void ApplyToAll(AreaAction areaAction)
        {
            foreach (KeyValuePair<int, Dictionary<int, IArea>> row in m_datum)
            {
                foreach (KeyValuePair<int, IArea> cell in row.Value)
                {
                    areaAction(cell.Value);
                }
            }
        }

        /// <summary>
        /// Returns a new list, so later changes to the model do not alter it; order follows
        /// dictionary enumeration.
        /// </summary>
        public ArrayList getArrayList()
        {
            ArrayList a = new ArrayList();
            foreach (KeyValuePair<int, Dictionary<int, IArea>> row in m_datum)
            {
                foreach (KeyValuePair<int, IArea> cell in row.Value)
                {
                    a.Add(cell.Value);
                }
            }
            return a;
        }

        /// <summary>
        /// Scans the repeat-index set and returns the first area whose ID matches, or null; with
        /// several matches the one returned depends on enumeration order.
        /// </summary>
        public IArea GetByIdAndRepeatIndex(String id, int idx)
        {
            Dictionary<IArea, IArea> Areas = GetByRepeatIndexRaw(idx);
            if (Areas != null)
            {
                foreach (KeyValuePair<IArea, IArea> kp in Areas)
                {
                    if (kp.Key.ID.Equals(id))
                    {
                        return kp.Key;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new set of the matching areas, or null when the repeat index is unknown or
        /// nothing matches, rather than an empty set.
        /// </summary>
        public Dictionary<IArea,IArea> GetAreasByIdAndRepeatIndex(String id, int idx)
        {
            Dictionary<IArea, IArea> areaByrepeat = GetByRepeatIndexRaw(idx);
            if (areaByrepeat == null)
            {
                return null;
            }
            IEnumerable<KeyValuePair<IArea, IArea>> Areas = areaByrepeat.Where(s => s.Key.ID.Equals(id));

            if (Areas.Count() > 0)
            {
                Dictionary<IArea, IArea> retVal = new Dictionary<IArea, IArea>();
                Areas.ToList().ForEach(s =>
                {
                    retVal.Add(s.Key, null);
                });

                return retVal;
            }

            return null;
        }

        /// <summary>
        /// Row and column pair produced by getRcFromAddress.
        /// </summary>
        private struct RC
        {
            public int m_row;
            public int m_column;
        }
    }
}
