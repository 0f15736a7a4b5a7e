/*
 * Requests several floor-plan layouts from a remote generation service at once and turns each
 * reply into a checked plan. RunMultipleAsync makes one deep copy of Input per attempt, differing
 * only in TryIndex, and runs GenerateAsync for all of them concurrently. Each attempt posts its
 * copy. At most two replies at a time are then parsed, geometry-checked, converted into a Plan and
 * compared with plans already held. Every attempt that is not cancelled publishes one entry to
 * Results, and an accepted plan also goes to Plans, through the SynchronizationContext captured in
 * the constructor. The most important failure message of the run is kept for FailureFeedback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Geometry;
using Planning.Generate.Input;
using Planning.Generate.Output;
using Utils;
using Dorvomex;
using Dorvomex.Entities;
using Dorvomex.PlanFiltering;
using Dorvomex.Settings;

namespace Planning.Generate
{
    public class Generate
    {
        /// <summary>
        /// One client is shared by every instance and every attempt.
        /// </summary>
        private static readonly HttpClient Client = CreateClient();
        public Input.Input Input { get; }
        public ObservableCollection<Plan> Plans { get; }
        /// <summary>
        /// One bool per finished attempt: true for a plan added to Plans, false for any rejection
        /// or failure.
        /// </summary>
        public ObservableCollection<bool> Results { get; }

        /// <summary>
        /// Plans of the current run that passed the uniqueness check, whether or not they met the
        /// settings; cleared at the start of every run.
        /// </summary>
        public List<Plan> GeneratedUniquePlans { get; } = new();
        private const int MaxConcurrentPostProcessors = 2;
        /// <summary>
        /// Limits ProcessResponseAsync to two concurrent executions; the HTTP requests themselves
        /// are not limited.
        /// </summary>
        private readonly SemaphoreSlim postProcessingSemaphore = new(MaxConcurrentPostProcessors, MaxConcurrentPostProcessors);
        /// <summary>
        /// Replaced in RunMultipleAsync only after a cancellation, so Cancel stops the current run
        /// without blocking later runs.
        /// </summary>
        private CancellationTokenSource cancellation = new();
        private readonly object planReservationsLock = new();
        private readonly object publicationLock = new();
        private readonly object failureFeedbackLock = new();
        /// <summary>
        /// Each plan claimed in this run or already in Plans, paired with a completion that becomes
        /// true when the plan is kept and false when its claim is dropped; duplicate attempts wait
        /// on it.
        /// </summary>
        private readonly List<Tuple<Plan, TaskCompletionSource<bool>>> planReservations = new();
        /// <summary>
        /// Context of the constructing thread; the actions that change the bound collections are
        /// posted to it.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;
        private string failureFeedback;
        /// <summary>
        /// Starting at -1 lets the first recorded failure win, since every caller passes a priority
        /// of at least 0.
        /// </summary>
        private int failureFeedbackPriority = -1;
        /// <summary>
        /// Feedback starting with exactly this text is recorded at the top priority 3.
        /// </summary>
        private const string UsageLimitFeedbackPrefix = "Monthly attempt limit reached.";

        // Settable, so a test or run can point the requests at a stand-in service.
        public static string GenerateEndpoint = "https://generation-gateway.example/deploystage/myresource/";

        public Generate(Input.Input input, ObservableCollection<Plan> plans, ObservableCollection<bool> results)
        {
            Input = input;
            Plans = plans;
            Results = results;
            synchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Starts a run without awaiting it.
        /// </summary>
        public void RunMultiple(int amount) => RunMultipleAsync(amount);

        public async Task RunMultipleAsync(int amount)
        {
            if (amount <= 0) return;

            // Inputs are copied before any state is reset, one per attempt, with TryIndex 0 to
            // amount-1.
            var inputs = DiversifyInputs(amount);
            GeneratedUniquePlans.Clear();
            // Seeding claims from the current Plans makes a generated duplicate of a plan already
            // shown be rejected at once.
            ResetPlanReservations();
            ResetFailureFeedback();
            if (cancellation.IsCancellationRequested) cancellation = new CancellationTokenSource();
            // Each attempt gets the shared Input for boundary and facades and its own copy for the
            // request. GenerateAsync catches its own errors, so one failed attempt does not stop
            // the others.
            await Task.WhenAll(inputs.Select(input => GenerateAsync(Input, input, cancellation.Token))).ConfigureAwait(false);
        }

        /// <summary>
        /// Cancelled attempts return without publishing, so Results can end up with fewer entries
        /// than requested.
        /// </summary>
        public void Cancel() => cancellation.Cancel();

        public string FailureFeedback
        {
            get
            {
                lock (failureFeedbackLock) return failureFeedback;
            }
        }

        /// <summary>
        /// Posts one input, turns the reply or the error into a publication action, and runs that
        /// action on the captured context.
        /// </summary>
        private async Task GenerateAsync(Input.Input originalInput, Input.Input input, CancellationToken cancellationToken)
        {
            Action publication;
            try
            {
                var payload = IO.Serialize(new Total(input), true);
                using var content = new StringContent(payload, System.Text.Encoding.UTF8, "application/json");
                using var response = await Client.PostAsync(GenerateEndpoint, content, cancellationToken).ConfigureAwait(false);
                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Checked after the body is read, so a cancellation arriving during the read still
                // drops the result.
                cancellationToken.ThrowIfCancellationRequested();
                if (!response.IsSuccessStatusCode)
                {
                    var feedback = HttpFailureFeedback(response, result);
                    // A usage-limit message records at 3 and any other HTTP failure at 2, so these
                    // override network or parsing messages.
                    RecordFailure(feedback, IsUsageLimitFeedback(feedback) ? 3 : 2);
                    publication = CreateFailurePublication();
                }
                else
                {
                    // If the wait is cancelled the semaphore was never taken, and the finally
                    // below is not reached.
                    await postProcessingSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                    try
                    {
                        publication = await ProcessResponseAsync(originalInput, result).ConfigureAwait(false);
                    }
                    finally
                    {
                        postProcessingSemaphore.Release();
                    }
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // Only a cancellation of this run's token ends silently; a timeout of the shared
                // client throws TaskCanceledException without it and falls to the general handler.
                return;
            }
            catch (Exception ex)
            {
                // Priority 1 covers network errors and exceptions from processing, including those
                // rethrown after a released claim.
                RecordFailure(ex is HttpRequestException or TaskCanceledException
                    ? "The generation service could not be reached. Check the connection and try again."
                    : "A generated response could not be processed.", 1);
                publication = CreateFailurePublication();
            }

            await RunOnCapturedContextAsync(publication, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks the reply in a fixed order: parse, geometry, axis alignment, conversion,
        /// uniqueness, settings. It returns the collection update to publish. Each early exit
        /// records a priority-0 message, except a duplicate, which records none.
        /// </summary>
        private async Task<Action> ProcessResponseAsync(Input.Input originalInput, string result)
        {
            var output = IO.SafeDeserialize<Output.Output>(result, true, out var success);
            if (output == null || !success)
            {
                RecordFailure("The generation service returned an unreadable response.");
                return CreateFailurePublication();
            }

            if (!output.ok)
            {
                var feedback = string.IsNullOrWhiteSpace(output.feedback)
                    ? "The generation service rejected the request."
                    : output.feedback;
                RecordFailure(feedback, IsUsageLimitFeedback(feedback) ? 3 : 2);
                return CreateFailurePublication();
            }
            if (!HasValidOutputGeometry(output))
            {
                RecordFailure("The generation service returned incomplete room geometry.");
                return CreateFailurePublication();
            }

            if (!AreRoomsAxisAlignedApproximately(output.Rooms))
            {
                RecordFailure("Generated room geometry was not axis aligned.");
                return CreateFailurePublication();
            }
            // Internal walls are cut against the caller's original boundary, not against anything
            // in the reply.
            var internalWalls = CreateInternalWalls(originalInput.Geometry.Boundary, output.Rooms);
            // The entrance is snapped onto that boundary before its point is passed to ParseInput.
            output.Entrance.SnapTo(originalInput.Geometry.Boundary);

            var geometryInput = new ParseInput(originalInput.Geometry.Boundary, internalWalls, originalInput.Geometry.Facades, output.Entrance.ToIntPoint());
            var (roomFunctions, roomPolygons) = output.GetFlatRooms();
            var plan = geometryInput.MakePlanGeometry(false, roomFunctions, roomPolygons);
            if (plan == null || !plan.Meta.ParsedInputToRoomsCorrectly)
            {
                RecordFailure("Generated layouts could not be converted into valid rooms.");
                return CreateFailurePublication();
            }

            var reservation = await ReserveIfUniqueAsync(plan).ConfigureAwait(false);
            // A duplicate publishes only a false result; no claim is held, so nothing needs
            // releasing.
            if (reservation.Item1) return CreateFailurePublication();
            var reservationCompletion = reservation.Item2;
            try
            {
                // Settings are checked only after the claim, so two equal plans are never
                // validated at the same time.
                if (!ValidatePlanAgainstSettings(plan))
                {
                    // The claim is kept even for a plan failing the settings, so later copies of
                    // it are rejected as duplicates instead of being checked again.
                    reservationCompletion.SetResult(true);
                    return () => { GeneratedUniquePlans.Add(plan); Results.Add(false); };
                }
                ParseInput.CompletePlan(plan, false);
                reservationCompletion.SetResult(true);
            }
            catch
            {
                // Dropping the claim wakes waiting duplicates with false so one of them can claim
                // the layout; the exception then reaches the general handler in GenerateAsync.
                ReleaseFailedReservation(plan, reservationCompletion);
                throw;
            }
            // Runs on the captured context; a plan enters Plans only here.
            return () =>
            {
                GeneratedUniquePlans.Add(plan);
                Plans.Add(plan);
                Results.Add(true);
            };
        }

        /// <summary>
        /// Returns (true, null) for a duplicate of a kept plan, otherwise (false, completion) after
        /// adding a claim the caller must complete. Example: attempts A and B build equal plans and
        /// A claims first, so B awaits A's completion. If A is kept, B gets true. If A fails, B
        /// loops and can claim the layout itself.
        /// </summary>
        private async Task<Tuple<bool, TaskCompletionSource<bool>>> ReserveIfUniqueAsync(Plan plan)
        {
            while (true)
            {
                Task<bool> duplicateCompletion;
                lock (planReservationsLock)
                {
                    var existingReservation = planReservations.FirstOrDefault(item => Same(item.Item1, plan));
                    if (existingReservation == null)
                    {
                        var completion = CreateReservationCompletion();
                        planReservations.Add(Tuple.Create(plan, completion));
                        return Tuple.Create(false, completion);
                    }

                    duplicateCompletion = existingReservation.Item2.Task;
                }

                // Awaited outside the lock so the claim holder can still take the lock in
                // ReleaseFailedReservation.
                if (await duplicateCompletion.ConfigureAwait(false)) return Tuple.Create(true, (TaskCompletionSource<bool>)null);
            }
        }

        private void ResetPlanReservations()
        {
            lock (planReservationsLock)
            {
                planReservations.Clear();
                foreach (var existingPlan in Plans)
                {
                    var completion = CreateReservationCompletion();
                    completion.SetResult(true);
                    planReservations.Add(Tuple.Create(existingPlan, completion));
                }
            }
        }

        private void ReleaseFailedReservation(Plan plan, TaskCompletionSource<bool> completion)
        {
            lock (planReservationsLock)
            {
                planReservations.RemoveAll(item => ReferenceEquals(item.Item1, plan) && ReferenceEquals(item.Item2, completion));
            }
            // Completed after leaving the lock; woken waiters rescan and no longer find this
            // entry.
            completion.SetResult(false);
        }

        private static TaskCompletionSource<bool> CreateReservationCompletion()
        {
            // Continuations of waiting duplicates run asynchronously rather than inside the
            // SetResult call.
            return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private static HttpClient CreateClient()
        {
            return new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        }
        private Action CreateFailurePublication()
        {
            return () => Results.Add(false);
        }

        private static string HttpFailureFeedback(HttpResponseMessage response, string responseContent)
        {
            // Prefers the feedback text of the error body; otherwise, for example, status 503 with
            // reason Service Unavailable gives "The generation service returned 503 Service
            // Unavailable.".
            var output = IO.SafeDeserialize<Output.Output>(responseContent, true, out var success);
            if (success && !string.IsNullOrWhiteSpace(output?.feedback)) return output.feedback;
            return $"The generation service returned {(int)response.StatusCode} {response.ReasonPhrase}.";
        }

        private void ResetFailureFeedback()
        {
            lock (failureFeedbackLock)
            {
                failureFeedback = null;
                failureFeedbackPriority = -1;
            }
        }

        /// <summary>
        /// A later message of equal priority replaces the earlier one; a lower priority is ignored.
        /// Example: a 450-character message is trimmed and becomes its first 300 characters plus an
        /// ellipsis.
        /// </summary>
        private void RecordFailure(string feedback, int priority = 0)
        {
            if (string.IsNullOrWhiteSpace(feedback)) return;

            feedback = feedback.Trim();
            if (feedback.Length > 300)
            {
                feedback = feedback.Substring(0, 300) + "…";
            }

            lock (failureFeedbackLock)
            {
                if (priority < failureFeedbackPriority) return;
                failureFeedback = feedback;
                failureFeedbackPriority = priority;
            }
        }

        private static bool IsUsageLimitFeedback(string feedback)
        {
            return !string.IsNullOrWhiteSpace(feedback) && feedback.StartsWith(UsageLimitFeedbackPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Runs the action inline when there is no captured context or the caller is already on it;
        /// otherwise it posts the action and returns a task that completes, or faults, when the
        /// action has run.
        /// </summary>
        private Task RunOnCapturedContextAsync(Action action, CancellationToken cancellationToken)
        {
            if (synchronizationContext == null || ReferenceEquals(synchronizationContext, SynchronizationContext.Current))
            {
                // Without a context, attempts publish from several threads, so this lock
                // serializes changes to the collections.
                lock (publicationLock)
                {
                    if (!cancellationToken.IsCancellationRequested) action();
                }
                return Task.CompletedTask;
            }

            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            synchronizationContext.Post(_ =>
            {
                try
                {
                    // Cancellation is checked again when the posted action runs, since it can run
                    // after Cancel.
                    if (!cancellationToken.IsCancellationRequested) action();
                    completion.SetResult(true);
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            }, null);
            return completion.Task;
        }

        /// <summary>
        /// Treats two plans as the same when they have equal room counts and their sorted lists of
        /// room area plus function index match under Common.EqualDoubles. Because the lists are
        /// sorted, room order does not matter: values 20.0 and 12.0 match 12.0 and 20.0.
        /// </summary>
        private static bool Same(Plan a, Plan b)
        {
            if (a.Rooms.Length != b.Rooms.Length) return false;

            var distinctValueA = a.Rooms.Select(r => r.Boundary.Area() + Dorvomex.Utils.RoomFunctions.KnownIndexes[r.RoomFunction]).ToList().OrderBy(v => v).ToList();
            var distinctValueB = b.Rooms.Select(r => r.Boundary.Area() + Dorvomex.Utils.RoomFunctions.KnownIndexes[r.RoomFunction]).ToList().OrderBy(v => v).ToList();

            return Similarity.Same(distinctValueA, distinctValueB, Common.EqualDoubles);
        }

        /// <summary>
        /// Rejects a missing entrance, a missing or empty room map, a null polygon array, and any
        /// polygon with fewer than three points or an absolute area of 1e-05 or less.
        /// </summary>
        private static bool HasValidOutputGeometry(Output.Output output)
        {
            if (output?.Entrance == null || output.Rooms == null || output.Rooms.Count == 0 ||
                output.Rooms.Values.Any(polygons => polygons == null)) return false;

            var rooms = output.Rooms.GetFlattenedValues().ToList();
            return rooms.Count > 0 && rooms.All(polygon =>
                polygon?.Points != null && polygon.Points.Length >= 3 && Math.Abs(polygon.Area()) > 1e-05);
        }

        private static bool AreRoomsAxisAlignedApproximately(Dictionary<string, PFPolygon[]> rooms)
        {
            return rooms.GetFlattenedValues().All(IsAxisAlignedApproximately);
        }

        /// <summary>
        /// An edge fails when its shorter axis extent is over 1% of its longer one. Example: dx
        /// 1000, dy 5 gives 0.005 and passes; dy 20 gives 0.02 and fails.
        /// </summary>
        private static bool IsAxisAlignedApproximately(PFPolygon polygon)
        {
            const double allowedRatio = 0.01;
            foreach (var line in polygon.ExplodeToLines())
            {
                var dx = Math.Abs(line.End().X - line.Start().X);
                var dy = Math.Abs(line.End().Y - line.Start().Y);
                var longerSide = Math.Max(dx, dy);
                // Zero-length edges have no direction and are skipped.
                if (longerSide == 0) continue;
                if ((double)Math.Min(dx, dy) / longerSide > allowedRatio)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shared edges of neighbouring rooms appear twice before RemoveDuplicates. Only lines
        /// accepted by the boundary's FilterOnFullContainment become walls.
        /// </summary>
        private static IEnumerable<PFPolyline> CreateInternalWalls(PFPolygon boundary, Dictionary<string, PFPolygon[]> rooms)
        {
            var lines = rooms.GetFlattenedValues()
                .SelectMany(roomPolygon => roomPolygon.ExplodeToLines())
                .Where(l => l.Length() > 0)
                .ToList();
            var internalLines = Geo.RemoveDuplicates(lines);
            return boundary.FilterOnFullContainment(internalLines).Select(l => l.ToPolyline());
        }

        /// <summary>
        /// Each copy is independent of Input and of the other copies, apart from its TryIndex.
        /// </summary>
        private Input.Input[] DiversifyInputs(int amount)
        {
            var inputs = new Input.Input[amount];
            for (var t = 0; t < inputs.Length; t++)
            {
                inputs[t] = Input.DeepCopy();
                inputs[t].Settings.TryIndex = t;
            }

            return inputs;
        }
        /// <summary>
        /// Reads the global custom settings. Facade filters are checked first, then minimum sizes
        /// for five room functions; the first failing check ends the validation.
        /// </summary>
        public static bool ValidatePlanAgainstSettings(Plan plan)
        {
            var cs = CustomSettingsPresenter.CustomSettings;

            var dimensionCheck = DimensionalFilter.AllowsFacades(plan.GetSplittedRooms(), plan.Facades, cs.GetFacadeFilters());
            if (!dimensionCheck) return false;

            // When Minimal value is 0 then the value is ignored
            if (!ValidateRoomPolygons(plan, "Living", cs.MinimalAreaLivingRoom, cs.MinimalDimensionLivingRoom))
            {
                return false;
            }

            if (!ValidateRoomPolygons(plan, "Bed", cs.MinimalAreaBedroom, cs.MinimalDimensionBedroom))
            {
                return false;
            }

            if (!ValidateRoomPolygons(plan, "Bath", cs.MinimalAreaBathroom, cs.MinimalDimensionBathroom))
            {
                return false;
            }

            if (!ValidateRoomPolygons(plan, "WC", cs.MinimalAreaWC, cs.MinimalDimensionWC))
            {
                return false;
            }

            if (!ValidateRoomPolygons(plan, "Storage", cs.MinimalAreaStorage, cs.MinimalDimensionStorage))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Passes when both minimums are at most 0, or when every internal room of the function
        /// passes, which includes a plan with none.
        /// </summary>
        private static bool ValidateRoomPolygons(Plan plan, string roomFunction, double minArea, double minDim)
        {
            if (minArea > 0 || minDim > 0)
            {
                var polys = plan.GetInternalRoomPolygonsByFunction(roomFunction);
                foreach (var polygon in polys)
                {
                    var isValid = IsRoomValid(polygon, minArea, minDim);
                    if (!isValid)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Area is converted to square metres before the comparison. The dimension check uses the
        /// shorter side of the largest empty rectangle divided by 1000. Example: a shorter side of
        /// 2400 gives 2.4, which passes a minimum of 2.2.
        /// </summary>
        private static bool IsRoomValid(PFPolygon room, double minimalArea, double minimalDimension)
        {
            var area = room.Area() / GeometryUnits.PerSquareMetre;
            var isValidRoomArea = area >= minimalArea;

            if (!isValidRoomArea) return false;

            if (minimalDimension <= 0) return true;

            const bool outwards = false;
            // Searched with no obstacles; finding no rectangle fails the room.
            var largestFreeRectangle = room.LargestEmptyRectangle(outwards, new List<PFPolygon>());
            var isValidRoomDimension = largestFreeRectangle != null && largestFreeRectangle.MinSize() / 1_000.0 >= minimalDimension;

            if (!isValidRoomDimension) return false;

            return true;
        }
    }
}
