/*
 * Fills the shared CustomSettings with choices taken from the open Revit model, then saves them to
 * the settings file. PrepareSettingsBase loads the file and lists the model's wall and door names.
 * It then picks the exterior wall type whose walls overlap the user's boundary lines most. The
 * interior wall and door come from the user's internal walls, the previous session's names, or a
 * best guess. Each PrepareSettings overload runs the base step first, because loading replaces
 * CustomSettings, and saves last.
 */
using System.Collections.Generic;
using ClipperLib;
using Geometry;
using Utils;
using Autodesk.Revit.DB;
using Dorvomex.Furnishing;
using Dorvomex.Settings;
using System.IO;
using System;
using System.Linq;
using PluginUtils;

namespace JalneTix.Shared
{
    internal static class SettingUtils
    {
        /// <summary>
        /// Takes the boundary lines left after removing the facade, splits them into single
        /// segments, and moves them by the vector so they line up with the model's walls. The
        /// exterior index is left unchanged when no model wall overlaps.
        /// </summary>
        static void SetExternalWallByInputBoundary(PFPolygon polygon, IntPoint vector, List<PFPolyline> facade, DocUtils docUtils)
        {
            var generatedWallCandidates = polygon.AxisAlignedDifferenceLineLevel(facade).SelectMany(polyline => polyline.ExplodeToLines()).ToList();
            for (int i = 0; i < generatedWallCandidates.Count; i++)
            {
                generatedWallCandidates[i].Translate(vector);
            }
            int wallFamilyNameIndex = GetMostOverlappingWallFamilyNameIndex(docUtils, generatedWallCandidates, out bool success);
            if (!success)
            {
                return;
            }
            CustomSettingsPresenter.CustomSettings.SelectedWallExteriorIndex = wallFamilyNameIndex;
        }

        static void SetInternalWallByInput(List<PFPolyline> inputUserInternalWalls, IntPoint vector, DocUtils docUtils)
        {
            var generatedWallCandidates = inputUserInternalWalls.SelectMany(w => w.ExplodeToLines()).ToList();
            for (int i = 0; i < generatedWallCandidates.Count; i++)
            {
                generatedWallCandidates[i].Translate(vector);
            }
            int wallFamilyNameIndex = GetMostOverlappingWallFamilyNameIndex(docUtils, generatedWallCandidates, out bool success);
            if (!success)
            {
                return;
            }
            CustomSettingsPresenter.CustomSettings.SelectedWallInteriorIndex = wallFamilyNameIndex;
        }

        /// <summary>
        /// Adds up the overlap length per wall type name across all candidate lines and returns the
        /// WallFamilies index of the name with the largest total. For example, overlaps of 3 and 2
        /// with type "A" and 4 with "B" give A=5 and B=4, so "A" is chosen. On a tie the name met
        /// first wins, since OrderByDescending keeps insertion order. The returned index is 0 and
        /// success is false when nothing overlaps.
        /// </summary>
        static int GetMostOverlappingWallFamilyNameIndex(DocUtils docUtils, IEnumerable<PFLine> nonFacadeWalls, out bool success)
        {
            var enrichedWallsArchActLevel = docUtils.GetWallsLevel();
            var enrichedLines = enrichedWallsArchActLevel.Select(w => w.ToCurve().ToLine()).ToList();
            var wallNameByOverlap = new Dictionary<string, double>();
            foreach (var buildingWall in nonFacadeWalls)
            {
                // Overlap is computed only for axis-aligned pairs, and pairs that do not intersect
                // are skipped.
                for (int i = 0; i < enrichedWallsArchActLevel.Count; i++)
                {
                    var overlap = Geo.AxisAlignedLineIntersection(enrichedLines[i], buildingWall);
                    if (!overlap.Item3)
                        continue;
                    double overlapLength = Geo.Distance(overlap.Item1, overlap.Item2);
                    string wallName = enrichedWallsArchActLevel[i].WallType.Name;
                    if (wallNameByOverlap.ContainsKey(wallName))
                        wallNameByOverlap[wallName] += overlapLength;
                    else
                        wallNameByOverlap.Add(wallName, overlapLength);
                }
            }
            success = wallNameByOverlap.Any();
            if (!success)
            {
                return 0;
            }
            string bestWallTypeName = wallNameByOverlap.OrderByDescending(x => x.Value).First().Key;
            // The name is looked up in WallFamilies because the lines come from GetWallsLevel, and
            // the settings index must point into WallFamilies.
            return docUtils.WallFamilies.FindIndex(w => w.WallType.Name == bestWallTypeName);
        }

        static void SetInternalWallByGuesstimation(DocUtils docUtils)
        {
            CustomSettingsPresenter.CustomSettings.SelectedWallInteriorIndex =
                BestRevitWallCandidateIndex(docUtils.WallFamilies, WallFunction.Interior, CustomSettingsPresenter.CustomSettings.SelectedWallWidthInterior);
        }

        /// <summary>
        /// Scores each wall by its width distance from the desired width, plus 1000 when its
        /// function differs, minus 1 when its name contains the function name. The lowest score
        /// wins. For a desired width of 100, an Interior wall 120 wide named "Interior 120" scores
        /// 20+0-1=19, while an Exterior wall 100 wide scores 0+1000=1000. Ties keep the earlier
        /// index, and an empty list returns 0.
        /// </summary>
        internal static int BestRevitWallCandidateIndex(List<EnrichedWall> revitWalls, WallFunction wallFunction, int desiredWidth)
        {
            int bestWallIndex = 0;
            int bestDifference = int.MaxValue;
            for (int i = 0; i < revitWalls.Count; i++)
            {
                int currentDifference = 0;
                currentDifference += Math.Abs(desiredWidth - revitWalls[i].Width);
                currentDifference += revitWalls[i].WallType.Function == wallFunction ? 0 : 1000;
                currentDifference -= revitWalls[i].WallType.Name.ToLower().Contains(wallFunction.ToString().ToLower()) ? 1 : 0;
                if (currentDifference < bestDifference)
                {
                    bestDifference = currentDifference;
                    bestWallIndex = i;
                }
            }
            return bestWallIndex;
        }

        public static void PrepareSettingsBase(InputUser inputUser, DocUtils docUtils, out bool firstTime)
        {
            // Existence is checked before Load, so this tells whether a settings file was there
            // from an earlier session.
            firstTime = !File.Exists(Utilities.GetCustomSettingsPath("TorbeFen"));
            CustomSettingsPresenter.Load(Utilities.GetCustomSettingsPath("TorbeFen"));
            var revitWalls = docUtils.WallFamilies;
            var wallTupleList = revitWalls.ToList<IFullName>().ToReadableList();
            var doorTupleList = docUtils.DoorNamesWithTorbeFenFamilies();
            // Each name list and its Copy counterpart are built as separate lists from the same
            // names, so changing one leaves the other as it was.
            CustomSettingsPresenter.CustomSettings.SettingSupportRevit.WallNames = wallTupleList.Select(wallFam => wallFam.Item1).ToList();
            CustomSettingsPresenter.CustomSettings.SettingSupportRevit.WallNamesCopy = wallTupleList.Select(wallFam => wallFam.Item1).ToList();
            CustomSettingsPresenter.CustomSettings.SettingSupportRevit.DoorNames = doorTupleList.Select(doorFam => doorFam.Item1).ToList();
            CustomSettingsPresenter.CustomSettings.SettingSupportRevit.DoorNamesCopy = doorTupleList.Select(doorFam => doorFam.Item1).ToList();
            CustomSettingsPresenter.CustomSettings.SettingSupportRevit.doorNames = docUtils.DoorNamesWithTorbeFenFamilies();
            CustomSettingsPresenter.CustomSettings.SettingSupportRevit.RevitWallNames = revitWalls.ToList<IFullName>().ToReadableList();
            SetExternalWallByInputBoundary(inputUser.Boundary, inputUser.Vector, inputUser.Facade, docUtils);
        }

        /// <summary>
        /// Restores the interior wall by the full type name saved last time, and falls back to the
        /// scoring guess if that name is no longer in the model.
        /// </summary>
        static void SetInternalWallByPreviousSession(DocUtils docUtils)
        {
            int wallNameIndex = Common.FindIndex(docUtils.WallFamilies.Select(w => w.WallType.FullName()),
                (name) => name == CustomSettingsPresenter.CustomSettings.SettingSupportRevit.RevitInteriorWallName);
            if (wallNameIndex == -1)
            {
                SetInternalWallByGuesstimation(docUtils);
                return;
            }
            CustomSettingsPresenter.CustomSettings.SelectedWallInteriorIndex = wallNameIndex;
        }

        /// <summary>
        /// Restores the interior door by its saved name, and falls back to the door named from
        /// FurnitureType.Door if that name is gone.
        /// </summary>
        static void SetInternalDoorByPreviousSession(DocUtils docUtils)
        {
            int doorNameIndex = Common.FindIndex(docUtils.DoorNamesWithTorbeFenFamilies().Select(d => d.Item1),
                (name) => name.Equals(CustomSettingsPresenter.CustomSettings.SettingSupportRevit.RevitInteriorDoorName));
            if (doorNameIndex == -1)
            {
                SetInteriorDoorWithPFDoor(docUtils);
                return;
            }
            CustomSettingsPresenter.CustomSettings.SelectedInteriorDoorIndex = doorNameIndex;
        }

        static void SetInteriorDoorWithPFDoor(DocUtils docUtils)
        {
            // Looks for the door named "PF_" followed by the Door value; this gives -1 if the
            // model has no such door.
            CustomSettingsPresenter.CustomSettings.SelectedInteriorDoorIndex = Common.FindIndex(docUtils.DoorNamesWithTorbeFenFamilies()
                .Select(d => d.Item1), (name) => name.Equals("PF_" + FurnitureType.Door.ToString()));
        }

        public static void PrepareSettings(InputUser inputUser, DocUtils docUtils)
        {
            PrepareSettingsBase(inputUser, docUtils, out bool firstTime);
            // A first run has no saved names to restore, so the wall and door are guessed from the
            // model instead.
            if(firstTime)
            {
                SetInternalWallByGuesstimation(docUtils);
                SetInteriorDoorWithPFDoor(docUtils);
            }
            else
            {
                SetInternalWallByPreviousSession(docUtils);
                SetInternalDoorByPreviousSession(docUtils);
            }
            SaveSettings("TorbeFen");
        }

        /// <summary>
        /// The interior wall comes from the user's drawn internal walls whether or not settings
        /// existed before. If none overlap a model wall, the index loaded from the file is kept.
        /// </summary>
        public static void PrepareSettings(InputUserFurnish inputUserFurnish, DocUtils docUtils)
        {
            PrepareSettingsBase(inputUserFurnish, docUtils, out bool firstTime);
            SetInternalWallByInput(inputUserFurnish.InternalWalls, inputUserFurnish.Vector, docUtils);
            SaveSettings("TorbeFen");
        }

        static void SaveSettings(string appName)
        {
            // Writes the whole CustomSettings object to the same path PrepareSettingsBase loads
            // from, so the next session finds its choices there.
            global::Utils.IO.SaveSerialized(CustomSettingsPresenter.CustomSettings, Utilities.GetCustomSettingsPath(appName), false);
        }
    }
}
