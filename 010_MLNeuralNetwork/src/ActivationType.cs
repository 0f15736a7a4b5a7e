/*
 * Names four activation kinds: linear, sigmoid, ReLU and softmax.
 */
namespace ML.NeuralNetwork;

public enum ActivationType
{
    Linear,
    Sigmoid,
    ReLU,
    SoftMax
}
