/*
 * Holds the plan array and builds lookup tables from it. CreateIndexer computes an IndexerInfo for
 * each plan and files the plan's array position under each key. RemoveCustomPlans and
 * GetIdDictionary also work by array position.
 */
using System.Collections.Generic;
using Utils;
using Geometry;
using Dorvomex.Library;
using Dorvomex.Furnishing.Entities.Block;

namespace Dorvomex.PlanLibrary;

public class Planlibrary
{
    public LibraryFloorplan[] Floorplans { get; set; }
    public Indexer Indexer { get; set; }
    public List<BlockDefinition> CustomBlocks { get; set; } //existing blocks specific to a given library - e.g. custom blocks

    public Planlibrary(LibraryFloorplan[] floorplans)
    {
        Floorplans = floorplans;
    }

    public void CreateIndexer()
    {
        Indexer = new Indexer();

        // Array positions are the stored ids, so reordering or removing plans requires the indexer
        // to be rebuilt.
        for (ushort i = 0; i < Floorplans.Length; i++)
        {
            IndexerInfo indexerInfo = new(Floorplans[i]);
            Indexer.Areas[indexerInfo.Area].SafeAdd(i);
            Indexer.XDims[indexerInfo.XDim].SafeAdd(i);
            Indexer.YDims[indexerInfo.YDim].SafeAdd(i);
            Indexer.Beds[indexerInfo.Beds].SafeAdd(i);
            Indexer.Baths[indexerInfo.Baths].SafeAdd(i);
            Indexer.Countries[indexerInfo.Country].SafeAdd(i);

            for (ushort j = 0; j < 8; j++)
            {
                // Encodes the plan and the orientation together: plan 3, slot 5 gives 29, and 29 /
                // 8 = 3 while 29 % 8 = 5.
                ushort id = (ushort)(i * 8 + j);
                Indexer.FacadeOrientationTypes[indexerInfo.FacadePatterns[j]].SafeAdd(id);
            }
        }
    }

    public Dictionary<int, int> GetIdDictionary()
    {
        Dictionary<int, int> result = new();
        for (int i = 0; i < Floorplans.Length; i++)
            result.Add(i, Floorplans[i].Meta.Id);
        return result;
    }

    public void RemoveCustomPlans()
    {
        int indexOfFirst = -1;
        for (int i = 0; i < Floorplans.Length; i++)
        {
            if (Floorplans[i].Meta.External)
            {
                indexOfFirst = i;
                break;
            }
        }
        if (indexOfFirst == -1)
            return;

        // Passes the position of the first external plan to Cap. Removing every custom plan this
        // way depends on those plans coming after all built-in ones, which holds when
        // AddCustomPlans appended them.
        Floorplans = Floorplans.Cap(indexOfFirst);
    }
}
