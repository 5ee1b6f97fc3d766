/// <summary>
/// Three-value enum: AutoRotation is 0, so ReversePieces is 1 and Normal is 2.
/// </summary>
public enum Mode2Players
{
    AutoRotation = 0,
    ReversePieces,
    Normal
}
