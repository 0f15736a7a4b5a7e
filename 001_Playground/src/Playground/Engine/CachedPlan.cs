/*
 * Immutable cache entry pairing a built plan with its room mapping and retained-room set.
 */
using System.Collections.Generic;
using Dorvomex.Entities;

namespace Playground.Engine;

public sealed record CachedPlan(Plan Plan, int[] RoomIndices, ISet<int> RetainedRooms);
