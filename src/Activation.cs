/// <summary>
/// Names three activation choices as enum values: None, Relu and Sigmoid.
/// </summary>
public enum Activation {None,Relu,Sigmoid};
