// Stand-in for the game's TextReceiver (not the real game): what asks the text dialog for a text and receives the answer.
public partial interface TextReceiver
{
    string GetText();
    void SetText(string text);
}
