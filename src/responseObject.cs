/// <summary>
/// Chat server reply, whose JSON key response carries the answer text.
/// </summary>
public class responseObject
{
    public string response;
}
