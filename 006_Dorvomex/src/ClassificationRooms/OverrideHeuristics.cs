/*
 * Turns one probability vector per room into one function label per room. Each room first gets its
 * highest-scoring function from RoomFunctions.Known, so each vector must follow the order of Known
 * and KnownIndexes. A fixed chain of rules then edits that one label array in place: a bath
 * reachable from a public room, at most one WC and one Living, an entrance room that is public or
 * Circulation, at least one Bath, baths capped by bedrooms, and bedrooms next to an allowed
 * neighbour. Each rule sees the labels left by the rules before it, so changing their order
 * changes the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Utils;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Settings;
using Dorvomex.Utils;

namespace Dorvomex.ClassificationRooms;

public static class OverrideHeuristics
{
    public static string[] Compute(Dorvomex.Entities.Plan plan, List<double[]> probabilitiesNeuralNetwork)
    {
        var finalClassification = GetInitialClassification(probabilitiesNeuralNetwork).DeepCopyArray();
                               
        // A two-room plan always gets this fixed pair, whatever the probabilities say.
        if (probabilitiesNeuralNetwork.Count == 2)
        {
            return new[] {"Bath", "Living"};
        }

        MakeAtLeastOnePublicBathroom(plan, probabilitiesNeuralNetwork, ref finalClassification);
        // Each pass relabels the WC room the network is least sure of. With WC scores 0.9, 0.6 and
        // 0.4, the 0.4 room changes first, then the 0.6 room, and the 0.9 room keeps WC.
        while (CountOccurence("WC", finalClassification) > 1)
        {
            ChangeLeastSureToSecondBest("WC", probabilitiesNeuralNetwork, finalClassification);
        }

        while (CountOccurence("Living", finalClassification) > 1)
        {
            ChangeLeastSureToSecondBest("Living", probabilitiesNeuralNetwork, finalClassification);
        }
        
        EnsureEntranceRoomIsLivingOrCirculation(plan, finalClassification);
        MakeAtLeastOneBathroom(probabilitiesNeuralNetwork, finalClassification);

        // When there are bedrooms, baths may not outnumber them; when there are none, at most one
        // Bath may remain. With 3 Bath and 1 Bed this runs at least twice. The new label may
        // itself be Bed, which raises the Bed count and can end the loop sooner.
        while (
            (CountOccurence("Bath", finalClassification) > CountOccurence("Bed", finalClassification) &&
             CountOccurence("Bed", finalClassification) > 0) ||
            (CountOccurence("Bath", finalClassification) > 1 &&
             CountOccurence("Bed", finalClassification) == 0))
        {
            ChangeLeastSureToSecondBest("Bath", probabilitiesNeuralNetwork, finalClassification);
        }
       
        MakeConnectionsWork(plan, probabilitiesNeuralNetwork, finalClassification);

        return finalClassification;
    }

    /// <summary>
    /// Handles each bedroom that has no neighbour with an allowed function. It costs out two
    /// changes, relabelling the bedroom or relabelling one neighbour, and applies the one whose new
    /// label keeps the higher probability. Labels change during the loop, so later bedrooms are
    /// checked against neighbours that were already changed.
    /// </summary>
    private static void MakeConnectionsWork(Dorvomex.Entities.Plan plan, List<double[]> probabilitiesNeuralNetwork, string[] finalClassification)
    {
        var allowedNeighbors = Furnish.allowedDoorConnections["Bed"];
        for (int i = 0; i < plan.Rooms.Length; i++)
        {
            if (finalClassification[i] == "Bed")
            {
                bool isOk = false;
                var neighborIndexes = new List<int>();
                for (int j = 0; j < plan.Rooms.Length; j++)
                {
                    // Rooms only count as neighbours when their shared boundary is longer than
                    // Furnish.minLengthToConsiderConnectivity.
                    if (plan.Rooms[i].Boundary.ConnectivityLength(plan.Rooms[j].Boundary) > Furnish.minLengthToConsiderConnectivity)
                    {
                        neighborIndexes.Add(j);
                        var neighborRoomFunction = finalClassification[j];
                        if (allowedNeighbors.Contains(neighborRoomFunction))
                        {
                            isOk = true;
                        }
                    }
                }

                if (isOk == false)
                {
                    // change own function
                    var confidence = probabilitiesNeuralNetwork[i][RoomFunctions.KnownIndexes[finalClassification[i]]];
                    var bestIndex = 0;
                    var bestScore = 0d;
                    
                    for (int j = 0; j < probabilitiesNeuralNetwork[i].Length; j++)
                    {
                        if (probabilitiesNeuralNetwork[i][j] < confidence && probabilitiesNeuralNetwork[i][j] > bestScore)
                        {
                            bestScore = probabilitiesNeuralNetwork[i][j];
                            bestIndex = j;
                        }
                    }
                    
                    // change neighbor function
                    var neighborI = 0;
                    var neighborJ = 0;
                    var bestScoreNeighbor = 0d;
                    foreach (var j in neighborIndexes)
                    {
                        for (int k = 0; k < probabilitiesNeuralNetwork[j].Length; k++)
                        {
                            // The candidate must be an allowed neighbour function and score below
                            // that neighbour's current label. The best such candidate is taken
                            // across all neighbours.
                            if (allowedNeighbors.Contains(RoomFunctions.Known[k]) && probabilitiesNeuralNetwork[j][k] < probabilitiesNeuralNetwork[j][RoomFunctions.KnownIndexes[finalClassification[j]]] && probabilitiesNeuralNetwork[j][k] > bestScoreNeighbor)
                            {
                                bestScoreNeighbor = probabilitiesNeuralNetwork[j][k];
                                neighborI = j;
                                neighborJ = k;
                            }
                        }
                        
                    }

                    // decide cheapest one to change
                    if (bestScore > bestScoreNeighbor)
                    {
                        finalClassification[i] = RoomFunctions.Known[bestIndex];
                    }
                    else
                    {
                        finalClassification[neighborI] = RoomFunctions.Known[neighborJ];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts labels that are exactly equal to roomFunction, using ordinal string equality.
    /// </summary>
    private static int CountOccurence(string roomFunction, IEnumerable<string> roomFunctions)
    {
        int count = 0;
        foreach (var roomClassification in roomFunctions)
        {
            if (roomClassification == roomFunction)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Applies only when there are at least two bedrooms and fewer baths than bedrooms. If no Bath
    /// shares at least a door width of boundary with a room whose function is public, the non-Bath
    /// room with the highest Bath probability becomes a Bath. For example, with 3 Bed and 1 Bath
    /// that touches only bedrooms, one more room becomes Bath.
    /// </summary>
    private static void MakeAtLeastOnePublicBathroom(Dorvomex.Entities.Plan plan, List<double[]> probabilitiesNeuralNetwork, ref string[] finalClassification)
    {
        if (CountOccurence("Bath", finalClassification) < CountOccurence("Bed", finalClassification) && CountOccurence("Bed", finalClassification) >= 2)
        {
            bool alreadyOk = false;
            for (int i = 0; i < finalClassification.Length; i++)
            {
                if (finalClassification[i] == "Bath")
                {
                    for (int j = 0; j < finalClassification.Length; j++)
                    {
                        // The shared length is measured against Furniture.doorWidths for
                        // FurnitureType.Door.
                        if (Furnish.publicRoomFunctions.Contains(finalClassification[j]) && plan.Rooms[i].Boundary.ConnectivityLength(plan.Rooms[j].Boundary) >= Furniture.doorWidths[FurnitureType.Door])
                        {
                            alreadyOk = true;
                        }
                    }
                }
            }

            if (!alreadyOk)
            {
                var maxConfidenceBath = double.MinValue;
                var bestRoomIndexForBath = 0;

                for (int i = 0; i < probabilitiesNeuralNetwork.Count; i++)
                {
                    if (finalClassification[i] != "Bath")
                    {
                        var confidenceBath = probabilitiesNeuralNetwork[i][RoomFunctions.KnownIndexes["Bath"]];
                        if (confidenceBath > maxConfidenceBath)
                        {
                            maxConfidenceBath = confidenceBath;
                            bestRoomIndexForBath = i;
                        }
                    }
                }

                finalClassification[bestRoomIndexForBath] = "Bath";
            }
        }
    }

    /// <summary>
    /// Only the room at plan.EntranceRoomIndex can change. If its label is not in
    /// publicRoomFunctions it becomes Circulation; a public label stays as it is.
    /// </summary>
    private static void EnsureEntranceRoomIsLivingOrCirculation(Dorvomex.Entities.Plan plan, string[] finalClassification)
    {
        for (int i = 0; i < finalClassification.Length; i++)
        {
            if (plan.EntranceRoomIndex == i && !Furnish.publicRoomFunctions.Contains(finalClassification[i]))
            {
                finalClassification[i] = "Circulation";
            }
        }
    }

    /// <summary>
    /// Only rooms without a public function compete for Bath here. If every room is public, no
    /// candidate beats double.MinValue and room 0 is relabelled.
    /// </summary>
    private static void MakeAtLeastOneBathroom(List<double[]> probabilitiesNeuralNetwork, string[] finalClassification)
    {
        if (CountOccurence("Bath", finalClassification) == 0)
        {
            // find highest confidence of Bath
            var bestRoomIndex = 0;
            var maxConfidenceBath = double.MinValue;

            for (int i = 0; i < finalClassification.Length; i++)
            {
                if (!Furnish.publicRoomFunctions.Contains(finalClassification[i]))
                {
                    var confidenceBath = probabilitiesNeuralNetwork[i][RoomFunctions.KnownIndexes["Bath"]];
                    if (confidenceBath > maxConfidenceBath)
                    {
                        maxConfidenceBath = confidenceBath;
                        bestRoomIndex = i;
                    }
                }
            }

            finalClassification[bestRoomIndex] = "Bath";
        }
    }

    /// <summary>
    /// Finds the room labelled roomType with the lowest probability for that type; on a tie the
    /// first such room wins. It then gives that room its highest-scoring other function. Callers
    /// only invoke this while at least one room carries roomType, so index 0 is never used as an
    /// unmatched default.
    /// </summary>
    private static void ChangeLeastSureToSecondBest(string roomType, List<double[]> probabilitiesNeuralNetwork, string[] finalClassification)
    {
        var leastSureRoomIndex = 0;
        var leastSureConfidence = double.MaxValue;

        for (int i = 0; i < finalClassification.Length; i++)
        {
            if (finalClassification[i] == roomType)
            {
                var confidenceForRoom = probabilitiesNeuralNetwork[i][RoomFunctions.KnownIndexes[roomType]];
                if (confidenceForRoom < leastSureConfidence)
                {
                    leastSureConfidence = confidenceForRoom;
                    leastSureRoomIndex = i;
                }
            }
        }

        var maxConfidenceIndex = 0;
        var maxConfidence = double.MinValue;

        // The current type's position is skipped, so the result is always a different function.
        var currentTypeIndex = RoomFunctions.Known.FindIndex(r => r == roomType);
        for (int i = 0; i < probabilitiesNeuralNetwork[leastSureRoomIndex].Length; i++)
        {
            if (i != currentTypeIndex)
            {
                var confidence = probabilitiesNeuralNetwork[leastSureRoomIndex][i];
                if (confidence > maxConfidence)
                {
                    maxConfidence = confidence;
                    maxConfidenceIndex = i;
                }   
            }
        }
        
        finalClassification[leastSureRoomIndex] = RoomFunctions.Known[maxConfidenceIndex];
    }

    /// <summary>
    /// Maps the index that MaxIndex returns for each row through RoomFunctions.Known, so the labels
    /// line up with the room order in the list.
    /// </summary>
    private static string[] GetInitialClassification(List<double[]> probabilitiesNeuralNetwork)
    {
        var finalClassification = new string[probabilitiesNeuralNetwork.Count];
        for (int i = 0; i < probabilitiesNeuralNetwork.Count; i++)
        {
            finalClassification[i] = RoomFunctions.Known[probabilitiesNeuralNetwork[i].MaxIndex()];
        }

        return finalClassification;
    }
}
