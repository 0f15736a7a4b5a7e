using System;
using Xunit;

namespace Dorvomex.Tests;

public class EstimatorTests
{
    [Fact]
    public void PlanWithALivingRoomFailsLoudlyWithoutTheKitchenModel()
    {
        // Typing a room as Living builds its estimator right away. No model directory is set, so
        // kitchen_regressor.json is not found and the loader gives an empty network: parsing fails
        // instead of going on with a made-up kitchen length.
        var error = Assert.Throws<NullReferenceException>(() => DoorOptionTests.TwoRoomPlan("Living"));
        Assert.Contains("KitchenRegressor.NN.PassForward", error.StackTrace);
    }
}
