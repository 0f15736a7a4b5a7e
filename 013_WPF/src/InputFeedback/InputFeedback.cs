/*
 * Mutable holder that pairs an InputGeometryType with an InputEntityType; the constructor sets
 * both, and both can be written afterwards.
 */
namespace WPF.InputFeedback {
    using Geometry;
    public class InputFeedback {
        public InputGeometryType InputGeometryType { get; set; }
        public InputEntityType InputEntityType { get; set; }
        public InputFeedback(InputGeometryType inputGeometryType, InputEntityType inputEntityType) {
            this.InputGeometryType = inputGeometryType;
            this.InputEntityType = inputEntityType;
        }
    }
}
