/*
 * Finds library floor plans that fit an input boundary and turns them into scored plans.
 * FilterPlans narrows the library to plan indices, each with a set of variation codes 0 to 7,
 * where code / 2 is the rotation and code % 2 the mirror flag. GetPlanVariations snaps each
 * variation's bounding-box corners onto the input's snapping points. The candidates are then
 * ranked by ComputeScore, cut to the best one per plan and mirror state, given an axis scaling by
 * FindBestScalers, and rebuilt from the full library plan in TransformPlans. All fitting and
 * scoring happens in the rotated input frame held by Input, and ComputeRotatedWithLibraryPlans
 * rotates its results back by -Input.Rotation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ClipperLib;
using Utils;
using Geometry;
using Geometry.Float;
using Dorvomex;
using Dorvomex.Entities;
using Dorvomex.Furnishing.Entities;
using Dorvomex.Library;
using Dorvomex.PlanLibrary;
using Dorvomex.Settings;
using Meta = Dorvomex.PlanLibrary.Meta;
using Planning.Validation;

namespace Planning
{
    public class FindPlans
    {
        /// <summary>
        /// Set by SetBasics in both constructors; the filtering and scoring methods read the
        /// rotated geometry, stats and filter from it, so replacing it changes every later result.
        /// </summary>
        [AllowNull]
        public Input Input
        {
            get;
            set;
        }

        /// <summary>
        /// Its Floorplans array is addressed by the plan indices used throughout, including the
        /// indices stored in the Indexer sets.
        /// </summary>
        readonly Planlibrary planLibrary;
        public FindPlans(
            PFPolygon inputBoundary,
            IEnumerable<PFPoint> entrancePoints,
            IEnumerable<PFLine> entranceLines,
            IEnumerable<PFPolyline> facades,
            Planlibrary library,
            Filters.PlanFilter filter,
            Polygon2D boundary)
        {
            SetBasics(inputBoundary, entrancePoints, entranceLines, facades, filter, boundary);
            planLibrary = library;
        }

        /// <summary>
        /// Builds a default PlanFilter and loads the library by file name from pluginDirectory
        /// instead of taking one.
        /// </summary>
        public FindPlans(
            PFPolygon inputBoundary,
            IEnumerable<PFPoint> entrancePoints,
            IEnumerable<PFLine> entranceLines,
            IEnumerable<PFPolyline> facades,
            string pluginDirectory,
            Polygon2D boundary,
            string libraryName = "doNotRemove.txt")
        {
            var filter = new Filters.PlanFilter();

            SetBasics(inputBoundary, entrancePoints, entranceLines, facades, filter, boundary);
            planLibrary = Create.LoadPlanLibrary(pluginDirectory, libraryName, true);

        }

        void SetBasics(PFPolygon inputBoundary, IEnumerable<PFPoint> entrancePoints, IEnumerable<PFLine> entranceLines, IEnumerable<PFPoly> facades, Filters.PlanFilter filter_, Polygon2D boundary)
        {
            Input = new Input(filter_, inputBoundary, entrancePoints, entranceLines, facades, boundary);
        }

        public Result Compute()
        {
            return ReferencePlans();
        }

        /// <summary>
        /// Like Compute, but also returns the library plan behind each result at the same list
        /// position, and the angle the results were turned back by; e.g. minScore 0.5 drops any
        /// plan whose FitScore is below 0.5.
        /// </summary>
        internal Tuple<Result, List<LibraryFloorplan>, double> ComputeRotatedWithLibraryPlans(double minScore)
        {
            var validation = Validate.ValidateInput(Input.RotatedInputGeometry.Boundary);
            if (!validation.Item1)
            {
                // An invalid boundary gives empty lists, the validation message and a 0.0 angle.
                return Tuple.Create(new Result(new List<Plan>(0), validation.Item2), new List<LibraryFloorplan>(0), 0.0);
            }
            var sortedPlans = ReferenceLibraryPlans();
            var result = new List<Plan>();

            var libPlans = new List<LibraryFloorplan>();
            foreach (var libPlan in sortedPlans)
            {
                // Copied before MakePlan converts it, so the stored library plan is not affected
                // by anything later done to sortedPlan.
                LibraryFloorplan lib = libPlan.LibraryPlan.DeepCopy();
                var plan = MakePlan(libPlan, minScore);
                if (plan is not null)
                {
                    result.Add(plan);
                    // Added only together with its plan, which keeps result and libPlans
                    // index-aligned.
                    libPlans.Add(lib);
                }
            }

            // Drawings are made in the rotated frame, before the rotation back below, so they are
            // turned along with the plans.
            result.ForEach(p => p.MakeDrawing());

            // Rotate everything back to the original inputBoundary
            for (int i = 0; i < result.Count; i++)
            {
                result[i].Rotate(Geo.origin, -Input.Rotation);
            }

            // The third item is the angle that was applied to the results.
            return Tuple.Create(new Result(result, "Successful"), libPlans, -Input.Rotation);
        }

        /// <summary>
        /// Compute's path: it validates, ranks and converts, and ToList runs the lazy MakePlans
        /// sequence in one go.
        /// </summary>
        Result ReferencePlans()
        {
            var validation = Validate.ValidateInput(Input.RotatedInputGeometry.Boundary);
            if (!validation.Item1)
            {
                return new Result(new List<Plan>(0), validation.Item2);
            }
            var sortedPlans = ReferenceLibraryPlans();
            return new Result(MakePlans(sortedPlans).ToList(), "Successful");
        }
        private List<LibraryPlanTransformer> ReferenceLibraryPlans()
        {

            //  Filter plans according to global rules:
            //      1. External plans only
            //      2. Required number of beds / baths
            //      3. Required country
            var planIndices = FilterPlans();

            //  Create all variations of valid plans:
            //      1. all possible rotations
            //      2. with entrance in one of the outer bbvertices
            var allPlanVariations = GetPlanVariations(planIndices);

            // GroupBy keeps groups in order of first appearance and each group in source order, so
            // Take(1) keeps the top-scoring rotation and corner per plan index and mirror state;
            // e.g. plan 4 unmirrored at rotation 1 with score 0.8 beats its rotation 0 variant
            // with 0.7.
            var bestOptionPerPlan =
                SortByScore(allPlanVariations)  // sort everything by score
                .GroupBy(p => new { p.Index, p.Mirrored }) // unique plans can appear consecutively
                .SelectMany(group => group.Take(1))
                .ToList();

            // When true, FindBestScalers also requires RoomConfig to accept each scaled plan and
            // examines up to ten times as many candidates.
            bool filterOnDimensions = CustomSettingsPresenter.CustomSettings.FilterOnDimensions();
            FindBestScalers(bestOptionPerPlan, filterOnDimensions);
            // Plans for which no scaling reached a positive score passing the room check are not
            // marked as allowed here and drop out.
            var bestOptionsWithFittingSolution = bestOptionPerPlan.Where(p => p.AllowedDimensions).ToList();

            // Capped to AmountPlansFit before TransformPlans, which deep-copies and transforms
            // each full library plan.
            bestOptionsWithFittingSolution.Cap(CustomSettingsPresenter.CustomSettings.AmountPlansFit); // performance
            TransformPlans(bestOptionsWithFittingSolution);

            // Final ranking uses the scaled best-fit geometry, with the coordinate bias breaking
            // ties.
            return bestOptionsWithFittingSolution.OrderByDescending(unique => ComputeScoreBiased(unique.BestFitGeometry)).ToList();
        }

        /// <summary>
        /// Lazy: each plan is converted only when the caller enumerates this far, and plans
        /// rejected by MakePlan are skipped.
        /// </summary>
        private IEnumerable<Plan> MakePlans(IEnumerable<LibraryPlanTransformer> sortedPlans, double minScore = 0.0)
        {
            // first do internal plan checks
            foreach (var b in sortedPlans)
            {
                var plan = MakePlan(b, minScore);
                if (plan is not null)
                {
                    yield return plan;
                }
            }
        }
        /// <summary>
        /// Returns null when the library plan could not be parsed into rooms or its fit score falls
        /// below minScore.
        /// </summary>
        private Plan MakePlan(LibraryPlanTransformer sortedPlan, double minScore)
        {
            var plan = LibraryPlanToPlan(sortedPlan.LibraryPlan);

            if (!plan.Meta.ParsedInputToRoomsCorrectly)
            {
                return null;
            }

            // Scored on the scaled BestFitGeometry found by FindBestScalers, not on the unscaled
            // fit geometry used for sorting.
            plan.Meta.FitScore = ComputeScore(sortedPlan.BestFitGeometry);

            // Written as a negated >= so a NaN score, which fails every comparison, is rejected
            // too.
            if (!(plan.Meta.FitScore >= minScore))
            {
                return null;
            }
            return plan;
        }

        internal static Plan LibraryPlanToPlan(LibraryFloorplan libraryPlan)
        {
            // The internal walls are passed as a new list, so the parse step gets its own list
            // rather than the plan's collection.
            var libParseInput = new ParseInput(
                libraryPlan.Boundary,
                new List<PFPolyline>(libraryPlan.InternalWalls),
                libraryPlan.Facades,
                libraryPlan.Entrance.Point.ToIntPoint());

            return libParseInput.MakePlanFromLibraryPlan(
                libraryPlan,
                false,
                false);
        }

        /// <summary>
        /// Applies to a fresh copy of the full library plan the mirror, rotation and scaling found
        /// on its light fit geometry, in the same order, so the detailed plan ends up where the fit
        /// geometry was scored.
        /// </summary>
        void TransformPlans(IEnumerable<LibraryPlanTransformer> bestPlans)
        {
            foreach (var p in bestPlans)
            {
                var scale = p.Scaler;

                var orgLibraryPlan = planLibrary.Floorplans[p.Index];
                var libPlan = orgLibraryPlan.DeepCopy();

                if (p.Mirrored)
                    libPlan.MirrorYz();

                libPlan.Rotate(Geo.origin, p.Rotation);
                // Moves the copy's bounding-box corner CornerIndex onto the same corner of the
                // input's bounding box; the scaling below keeps that corner fixed while the
                // opposite sides move.
                libPlan.Translate(Geo.VectorTwoPoint(libPlan.Boundary.MakeBoundingBox().Corners()[p.CornerIndex], Input.RotatedInputGeometry.Boundary.MakeBoundingBox().Corners()[p.CornerIndex]));
                libPlan.Scale(libPlan.Boundary.MakeBoundingBox().Corners()[p.CornerIndex], scale, 1);

                p.LibraryPlan = libPlan;
            }
        }

        /// <summary>
        /// Tries the candidate scalings for plans in rank order and stores on each plan the
        /// best-scoring one, until AmountPlansFit plans have a positive score or the search limit
        /// is reached.
        /// </summary>
        void FindBestScalers(IList<LibraryPlanTransformer> bestPlans, bool filterOnDimensions)
        {
            int n = 0;
            int found = 0;
            int AmountToFind = CustomSettingsPresenter.CustomSettings.AmountPlansFit;

            // E.g. AmountPlansFit 5 and 120 plans: with the dimension filter up to 50 plans are
            // examined, otherwise 5; the loop stops early once 5 are found.
            for (int n_max = (filterOnDimensions ? Math.Min(bestPlans.Count, AmountToFind * 10) : Math.Min(bestPlans.Count, AmountToFind)); n < n_max && found < AmountToFind; n++)
            {
                // we find the scaler of the best plan by multiplying with all the scalers and take the highest score
                var plan = bestPlans[n];
                PFBoundingBox libraryBoundingBox = new PFBoundingBox(plan.fitGeometry.Boundary);

                // The corners come first and the entrance last, so index CornerIndex picks the
                // corner that GetPlanVariations snapped onto the input.
                List<IntPoint> snappingPoints = libraryBoundingBox.Corners().ToList();
                snappingPoints.Add(plan.fitGeometry.Entrance.ToIntPoint());



                var idx = plan.CornerIndex;
                // Using the snapped corner as the fixed point keeps the plan attached to the input
                // while it is stretched.
                var pointOrigin = snappingPoints[idx];

                var scales = FindScalers(libraryBoundingBox);

                // Starting at 0 means only positive scores are accepted; if no option beats it,
                // the plan's Scaler, BestFitGeometry and AllowedDimensions are left as they were.
                double bestScore = 0.0;

                foreach (var scale in scales)
                {
                    //transform a copy -> for now
                    LibraryPlanFitGeometry f = plan.fitGeometry.DeepCopy();
                    // Each scaling is tried on its own copy, so options do not stack on each
                    // other.
                    f.Scale(pointOrigin, scale);

                    var score = ComputeScore(f);

                    var check = !filterOnDimensions || AllowedRoomConfig(plan.Index, scale);

                    if (score > bestScore && check)
                    {
                        bestScore = score;
                        plan.Scaler = scale;
                        plan.BestFitGeometry = f;
                        plan.AllowedDimensions = true;
                    }
                }
                // Only plans that received a positive scaling count toward AmountToFind.
                if (!bestScore.AlmostEqualsZero())
                {
                    found++;
                }
            }
        }
        /// <summary>
        /// Scales a copy of the untransformed library plan about Geo.origin by the candidate
        /// factors and lets RoomConfig decide whether the resulting rooms are allowed.
        /// </summary>
        bool AllowedRoomConfig(int planIndex, Tuple<double, double> scaler)
        {
            LibraryFloorplan libPlan = planLibrary.Floorplans[planIndex].DeepCopy();
            libPlan.Scale(Geo.origin, scaler, 1);
            RoomConfig roomSizeConfiguration = new(libPlan);
            return roomSizeConfiguration.Allows();
        }

        /// <summary>
        /// Gives four options: unchanged, both axes, y only and x only; e.g. a primary scaler of
        /// (1.2, 0.9) gives (1,1), (1.2,0.9), (1,0.9) and (1.2,1).
        /// </summary>
        List<Tuple<double, double>> FindScalers(PFBoundingBox repBB)
        {
            var scalerPrimary = FindScaler(repBB);

            return new List<Tuple<double, double>>()
            {
                Tuple.Create(1.0, 1.0),
                Tuple.Create(scalerPrimary.Item1, scalerPrimary.Item2),
                Tuple.Create(1.0, scalerPrimary.Item2),
                Tuple.Create(scalerPrimary.Item1, 1.0)
            };
        }
        /// <summary>
        /// Scores the unscaled, snapped fit geometry; scaling is only tried later, for the plans
        /// that survive grouping.
        /// </summary>
        IOrderedEnumerable<LibraryPlanTransformer> SortByScore(List<LibraryPlanTransformer> plans)
        {
            return plans.OrderByDescending(p => ComputeScore(p.fitGeometry));
        }

        List<LibraryPlanTransformer> GetPlanVariations(DefaultDictionary<ushort, HashSet<ushort>> indexes)
        {
            // Facades are copied only when the input has them, because ComputeScore uses facades
            // only in that case.
            bool haveFacadeTag = Input.RotatedInputGeometry.Facades.Any();

            var allPlans = new List<LibraryPlanTransformer>();
            var snappingPoints = Input.Stats.SnappingPoints;
            foreach (var planIndex in indexes.Keys)
            {
                var orgLibPlan = planLibrary.Floorplans[planIndex];
                foreach (var vars in indexes[planIndex])
                {

                    // E.g. code 5 gives rotation 2, mirrored; code 2 gives rotation 1, unmirrored.
                    int rotation = vars / 2;
                    bool mirror = vars % 2 == 1;

                    var copyPlan = haveFacadeTag
                        ? new LibraryPlanFitGeometry(orgLibPlan.Boundary, orgLibPlan.Entrance.Point, orgLibPlan.Facades)
                        : new LibraryPlanFitGeometry(orgLibPlan.Boundary, orgLibPlan.Entrance.Point);

                    // Mirroring before rotating matches the order TransformPlans uses, so both
                    // produce the same placement.
                    if (mirror)
                        copyPlan.MirrorYz();

                    copyPlan.Rotate(Geo.origin, rotation);

                    var libPlanCorners = copyPlan.Boundary.MakeBoundingBox().Corners();

                    // Corner i is snapped onto snapping point i, and i is stored as CornerIndex;
                    // each variation yields one candidate per snapping point.
                    for (var i = 0; i < snappingPoints.Count; i++)
                    {
                        LibraryPlanFitGeometry transformedPlan = copyPlan.DeepCopy();

                        transformedPlan.Translate(Geo.VectorTwoPoint(libPlanCorners[i], snappingPoints[i]));
                        allPlans.Add(new LibraryPlanTransformer(transformedPlan, planIndex, i, mirror, rotation));
                    }
                }
            }
            return allPlans;
        }

        /// <summary>
        /// returns combinations of the indexer files of the plan library.
        /// The indexer files indexes all floorplans based on certain metric. After those 
        /// indexations the metrics are combined to give a list of plans which are intersected
        /// with the input.
        /// </summary>
        /// <returns></returns>
        DefaultDictionary<ushort, HashSet<ushort>> FilterPlans()
        {
            // First select output plans on external = True only
            DefaultDictionary<ushort, HashSet<ushort>> indexes = new();

            // Index k of bedAllowances permits plans with k beds; when no entry is true, beds are
            // not filtered at all.
            var bedAllowances = CustomSettingsPresenter.CustomSettings.AllowBeds();
            var needTestOnBeds = bedAllowances.Any(b => b);

            var bathAllowances = CustomSettingsPresenter.CustomSettings.AllowBaths();
            var needTestOnBaths = bathAllowances.Any(b => b);

            var needTestOnCountry =
                CustomSettingsPresenter.CustomSettings.SelectedCountryNL ||
                CustomSettingsPresenter.CustomSettings.SelectedCountryDE ||
                CustomSettingsPresenter.CustomSettings.SelectedCountryUK ||
                CustomSettingsPresenter.CustomSettings.SelectedCountryOther;

            // All eight rotation and mirror codes, given to every plan that passes the checks
            // below.
            var fullIndex = new HashSet<ushort>() { 0, 1, 2, 3, 4, 5, 6, 7 };
            for (int p = 0; p < planLibrary.Floorplans.Length; p++)
            {
                if (planLibrary.Floorplans[p].Meta.External)
                {
                    LibraryFloorplan libPlan = planLibrary.Floorplans[p];


                    /// Filter on number of beds
                    if (needTestOnBeds)
                    {
                        var numberOfBeds = libPlan.Rooms.Count(r => r.RoomFunction == "Bed");
                        // E.g. allowances [false, true, true, false]: a plan with 2 beds passes,
                        // one with 0 is skipped, and one with 4 is past the array and skipped.
                        if (numberOfBeds >= bedAllowances.Length || !bedAllowances[numberOfBeds])
                            continue;
                    }

                    /// Filter on number of baths
                    if (needTestOnBaths)
                    {
                        var numberOfBaths = libPlan.Rooms.Count(r => r.RoomFunction == "Bath");
                        // Bath allowances are offset by one: entry 0 permits one bath, so plans
                        // without a bath are always skipped when baths are tested.
                        if (numberOfBaths < 1 || numberOfBaths > bathAllowances.Length || !bathAllowances[numberOfBaths - 1])
                            continue;
                    }

                    /// Filter country
                    if (!needTestOnCountry || CountryAllowed(libPlan.Meta.Country))
                    {
                        indexes.Add((ushort)p, fullIndex);
                    }
                }
            }
            // With the private-library setting the indexer is not used, and every plan that passed
            // keeps all eight codes.
            if (CustomSettingsPresenter.CustomSettings.FilterOnPrivateLibrary)
                return indexes;

            // The index filters below add only the variations they allow, so they start from an
            // empty dictionary and keep to the plans that passed the checks above.
            var checkedPlans = new HashSet<ushort>(indexes.Keys);
            indexes = new();
            HashSet<ushort> currentResults = new();

            // area                    
            var areaDomain = Input.Filter.SpatialFilter.AreaDomain;

            // Walks the area domain from one snapped end to the other in steps of
            // snappingDistanceArea, using each step as a uint key; a plan in any matching bucket
            // is kept, and a domain hitting no key leaves no plans.
            for (var i = Common.NearestValue(areaDomain.Va, Indexer.snappingDistanceArea); i <= Common.NearestValue(areaDomain.Vb, Indexer.snappingDistanceArea); i += Indexer.snappingDistanceArea)
            {
                var value = (uint)i;
                if (planLibrary.Indexer.Areas.ContainsKey(value))
                {
                    currentResults.UnionWith(planLibrary.Indexer.Areas[value]);
                }
            }

            // beds            
            if (needTestOnBeds)
            {
                var indexOnBeds = new HashSet<ushort>();
                for (int bedIndex = 0; bedIndex < bedAllowances.Length; bedIndex++)
                {
                    if (bedAllowances[bedIndex])
                    {
                        // Beds buckets are keyed by the bed count itself, matching index k of
                        // bedAllowances.
                        indexOnBeds.UnionWith(planLibrary.Indexer.Beds[(byte)bedIndex]);
                    }
                }
                currentResults.IntersectWith(indexOnBeds);
            }

            // baths
            if (needTestOnBaths)
            {
                var indexOnBaths = new HashSet<ushort>();
                for (int bathIndex = 0; bathIndex < bathAllowances.Length; bathIndex++)
                {
                    if (bathAllowances[bathIndex])
                    {
                        // Baths buckets are keyed by count, so entry bathIndex maps to bathIndex +
                        // 1 baths, as in the first pass.
                        indexOnBaths.UnionWith(planLibrary.Indexer.Baths[(byte)(bathIndex + 1)]);
                    }
                }
                currentResults.IntersectWith(indexOnBaths);
            }

            // country
            if (CustomSettingsPresenter.CustomSettings.SelectedCountryOther || CustomSettingsPresenter.CustomSettings.SelectedCountryNL || CustomSettingsPresenter.CustomSettings.SelectedCountryUK || CustomSettingsPresenter.CustomSettings.SelectedCountryDE)
            {
                var indexOnCountry = new HashSet<ushort>();
                if (CustomSettingsPresenter.CustomSettings.SelectedCountryNL)
                {
                    indexOnCountry.UnionWith(planLibrary.Indexer.Countries[(byte)Meta.Country.NL]);
                }
                if (CustomSettingsPresenter.CustomSettings.SelectedCountryDE)
                {
                    indexOnCountry.UnionWith(planLibrary.Indexer.Countries[(byte)Meta.Country.DE]);
                }
                if (CustomSettingsPresenter.CustomSettings.SelectedCountryUK)
                {
                    indexOnCountry.UnionWith(planLibrary.Indexer.Countries[(byte)Meta.Country.UK]);
                }
                if (CustomSettingsPresenter.CustomSettings.SelectedCountryOther)
                {
                    // Other means every plan index not listed under NL, DE or UK.
                    var other = new HashSet<ushort>(Enumerable.Range(0, planLibrary.Floorplans.Length).Select(i => (ushort)i));
                    other.ExceptWith(planLibrary.Indexer.Countries[(byte)Meta.Country.NL]); // and not nl
                    other.ExceptWith(planLibrary.Indexer.Countries[(byte)Meta.Country.DE]); // and not de
                    other.ExceptWith(planLibrary.Indexer.Countries[(byte)Meta.Country.UK]); // and not uk
                    indexOnCountry.UnionWith(other);
                }


                currentResults.IntersectWith(indexOnCountry);
            }
            // Keeps only plans that also passed the external, bed, bath and country checks of the
            // first pass.
            currentResults.IntersectWith(checkedPlans);

            // Dimensions
            var xDimensionOptions = AllowedDimensions(Input.Filter.SpatialFilter.XSizeDomain, Input.Filter.SpatialFilter.YSizeDomain);
            // implemented this way because of regular domain expansion
            var yDimensionOptions = AllowedDimensions(Input.Filter.SpatialFilter.YSizeDomain, Input.Filter.SpatialFilter.XSizeDomain); // flip x and y

            var possible = new Dictionary<ushort, bool[]>();
            foreach (var idx in currentResults)
            {
                // Slot 0 says the plan fits unswapped, slot 1 that it fits with swapped axes.
                possible.Add(idx, new bool[2]); // x, y
                if (xDimensionOptions.Contains(idx))
                {
                    possible[idx][0] = true;
                }
                if (yDimensionOptions.Contains(idx))
                {
                    possible[idx][1] = true;
                }
            }

            // facade
            // get the combinations for each plan and check if they intersect
            if (Input.RotatedInputGeometry.Facades.Any())
            {
                var inputFS = new FacadeOrientation(Input.RotatedInputGeometry.Boundary, Input.RotatedInputGeometry.Facades);
                var inputPattern = inputFS.FacadePattern;
                var variations = GetFacadePatternVariations(inputPattern);

                var allPlanFS = new HashSet<ushort>();
                foreach (var variation in variations)
                {
                    // Each value packs plan index * 8 + rotation and mirror code.
                    allPlanFS.UnionWith(planLibrary.Indexer.FacadeOrientationTypes[variation]); // this is combination of planIndex and rotation/mirror
                }

                foreach (var planFacadeCombination in allPlanFS)
                {
                    // E.g. 43 gives plan 5 and code 3: rotation 1, mirrored, so x_or_y is 1 and
                    // the swapped-axes check decides.
                    ushort planIndex = (ushort)(planFacadeCombination / 8);
                    ushort rotationMirror = (ushort)(planFacadeCombination % 8);

                    int x_or_y = (rotationMirror / 2) % 2; // true - y
                    if (possible.ContainsKey(planIndex) && possible[planIndex][x_or_y])
                    {
                        // A code is added only if its facade orientation matches and its
                        // dimensions fit in the matching axis order.
                        indexes[planIndex].SafeAdd(rotationMirror);
                    }
                }
            }
            else
            {
                // Codes 0, 1, 4, 5 are rotations 0 and 2, which keep the axes; 2, 3, 6, 7 are
                // rotations 1 and 3, which swap them.
                var xHS = new HashSet<ushort>() { 0, 1, 4, 5 };
                var yHS = new HashSet<ushort>() { 2, 3, 6, 7 };

                foreach (var planFS in possible.Keys)
                {
                    if (possible[planFS][0])
                    {
                        indexes[planFS].SafeAdd(xHS);
                    }
                    if (possible[planFS][1])
                    {
                        indexes[planFS].SafeAdd(yHS);
                    }
                }
            }

            return indexes;
        }
        /// <summary>
        /// Countries other than NL, DE and UK are governed by the Other setting.
        /// </summary>
        static bool CountryAllowed(Meta.Country country)
        {
            CustomSettings settings = CustomSettingsPresenter.CustomSettings;
            if (country == Meta.Country.NL)
            {
                return settings.SelectedCountryNL;
            }
            else if (country == Meta.Country.DE)
            {
                return settings.SelectedCountryDE;
            }
            else if (country == Meta.Country.UK)
            {
                return settings.SelectedCountryUK;
            }

            return settings.SelectedCountryOther;
        }

        /// <summary>
        /// Adds to the input pattern every pattern with one bit flipped where that bit differs from
        /// a neighbour, so facade runs that start or end one position earlier or later also match.
        /// </summary>
        HashSet<ushort> GetFacadePatternVariations(ushort pattern)
        {
            var variations = new HashSet<ushort>() { pattern };

            var bPattern = pattern.ToBoolArray();

            // A uniform pattern has no run edges, so only itself is looked up.
            if (bPattern.AllSame())
            {
                return variations;
            }

            for (int idx = 0; idx < bPattern.Length; idx++)
            {
                bool prev = bPattern.Prev(idx);
                bool next = bPattern.Next(idx);
                bool cur = bPattern[idx];

                // Bits whose neighbours both equal them lie inside a run and are never flipped.
                if (cur != prev || cur != next)
                {
                    var copyBPat = bPattern.DeepCopyArray();
                    copyBPat[idx] = !copyBPat[idx];
                    variations.Add(copyBPat.ToUShort());
                }
            }

            return variations;
        }

        /// <summary>
        /// A plan is kept only if its x extent lies in the first domain and its y extent in the
        /// second.
        /// </summary>
        HashSet<ushort> AllowedDimensions(Domain x, Domain y)
        {
            // x, y is for width and length of plan
            var xUShorts = AllowedInSingularDimension(x, true);
            var yUShorts = AllowedInSingularDimension(y, false);
            xUShorts.IntersectWith(yUShorts); // equal values are mirrored rectangles, as both x and y in range
            return xUShorts;
        }
        HashSet<ushort> AllowedInSingularDimension(Domain domain, bool xDomain)
        {
            var setAllowed = new HashSet<ushort>();

            // Same stepping as the area filter, over snappingDistanceDim, with each step used as a
            // uint key into XDims or YDims.
            for (var i = Common.NearestValue(domain.Va, Indexer.snappingDistanceDim); i <= Common.NearestValue(domain.Vb, Indexer.snappingDistanceDim); i += Indexer.snappingDistanceDim)
            {
                var value = (uint)i;
                if (xDomain)
                {
                    if (planLibrary.Indexer.XDims.ContainsKey(value))
                        setAllowed.UnionWith(planLibrary.Indexer.XDims[value]);
                }
                else
                {
                    if (planLibrary.Indexer.YDims.ContainsKey(value))
                        setAllowed.UnionWith(planLibrary.Indexer.YDims[value]);
                }
            }

            return setAllowed;
        }

        /// <summary>
        /// Ratio of input to library bounding-box size per axis; e.g. input width 12000 and library
        /// width 10000 give 1.2, then clamped.
        /// </summary>
        private Tuple<double, double> FindScaler(PFBoundingBox bbLibPlan)
        {
            var x = CapScaleFactor(Input.Stats.BbInput.DiffX() / (double)bbLibPlan.DiffX());
            var y = CapScaleFactor(Input.Stats.BbInput.DiffY() / (double)bbLibPlan.DiffY());

            return Tuple.Create(x, y);
        }

        private double CapScaleFactor(double factor)
        {
            // Clamps to the configured range; e.g. 1.2 with MaximalScalingFit 1.1 becomes 1.1.
            return factor.CapValue(CustomSettingsPresenter.CustomSettings.MinimalScalingFit, CustomSettingsPresenter.CustomSettings.MaximalScalingFit);
        }


        bool FilterOnDimensions()
        {
            return
                (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalAreaLivingRoom)) ||
                (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalAreaBedroom)) ||
                (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalAreaBathroom)) ||
                (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalAreaWC)) ||
                (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalAreaStorage)) ||
            (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalDimensionLivingRoom)) ||
                (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalDimensionBedroom)) ||
                (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalDimensionBathroom)) ||
                (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalDimensionWC)) ||
                (!Common.AlmostEqualsZero(CustomSettingsPresenter.CustomSettings.MinimalDimensionStorage));
        }

        /// <summary>
        /// Overlap value from Geo.JI minus an entrance penalty; e.g. an entrance 2 m away costs
        /// 0.05 * 2^1.7, about 0.16.
        /// </summary>
        double BaseScore(LibraryPlanFitGeometry libraryPlan)
        {
            double jo = Geo.JI(Input.RotatedInputGeometry.Boundary, libraryPlan.Boundary);
            double distEntranceMeters = DistanceEntranceMeters(libraryPlan);
            return jo - 0.05 * Math.Pow(distEntranceMeters, 1.7);
        }
        double DistanceEntranceMeters(LibraryPlanFitGeometry libraryPlan)
        {
            // Nearest distance from the library entrance to any input entrance point or shortened
            // entrance line.
            double min = Input.RotatedInputGeometry.EntrancePoints.MinIfAny(entrance => entrance.Distance(libraryPlan.Entrance));
            double minLine = Input.ShortenedEntranceLines.MinIfAny(entrance => entrance.Distance(libraryPlan.Entrance));
            var minboth = Math.Min(min, minLine);
            // Distances above 3000 units grow only by 0.001 per unit, so far entrances still rank
            // worse without dominating; e.g. 5000 becomes 3005 before conversion to metres.
            return (Math.Min(minboth, 3000) + minboth * 0.001) / GeometryUnits.PerMetre;
        }

        double ComputeScoreBiased(LibraryPlanFitGeometry libraryFloorplan)
        {
            var baseScore = ComputeScore(libraryFloorplan);

            // if all else is equivalent, choose the closest solution to x and y.
            var bias = libraryFloorplan.Entrance.X * 0.0000000000000000001 + libraryFloorplan.Entrance.Y * 0.00000000000000000001;
            return baseScore + bias;
        }
        /// <summary>
        /// Without input facades only the base score counts; with facades the result is the mean of
        /// base and facade scores.
        /// </summary>
        double ComputeScore(LibraryPlanFitGeometry libraryPlan)
        {
            double baseScore = BaseScore(libraryPlan);
            if (!Input.RotatedInputGeometry.Facades.Any())
            {
                return baseScore;
            }

            FacadeOrientation orientationLibraryPlan = new(libraryPlan.Boundary, libraryPlan.Facades);
            var facadeScore = FacadeScore(orientationLibraryPlan);
            return (baseScore + facadeScore) / 2.0;
        }
        /// <summary>
        /// Each of the four sides contributes a quarter, so full agreement on every side gives 1.0.
        /// </summary>
        double FacadeScore(FacadeOrientation b)
        {
            double total = 0.0;


            for (int i = 0; i < 4; i++)
            {
                double jo = JIFacadeDomains(b, i);
                jo /= 4.0;
                total += jo; // parts each amount to 25%
            }

            return total;
        }

        /// <summary>
        /// note all difference bounding boxes are rectilinear!
        /// </summary>
        /// <param name="domainsCandidate"></param>
        /// <param name="index">nr 0 ... 3</param>
        /// <returns></returns>
        double JIFacadeDomains(FacadeOrientation domainsCandidate, int index)
        {
            // Even indices are measured against the input bounding-box width, odd ones against its
            // height.
            long xOrY = index % 2 == 0 ? Input.Stats.BbInput.DiffX() : Input.Stats.BbInput.DiffY();


            var fitOpen = Utils.MultiDomain.IntersectDomains(Input.Stats.FacadeOrientation.OpenDomains[index], domainsCandidate.OpenDomains[index]);
            var fitClosed = Utils.MultiDomain.IntersectDomains(Input.Stats.FacadeOrientation.ClosedDomains[index], domainsCandidate.ClosedDomains[index]);


            // E.g. side length 10000 with 6000 of open overlap and 3000 of closed overlap gives
            // 0.9, a quarter of which FacadeScore adds.
            return (fitOpen.Sum(domain => domain.Range()) + fitClosed.Sum(domain => domain.Range())) / (double)xOrY;
        }
    }
}
