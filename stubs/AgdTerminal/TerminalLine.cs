/*
 * Stand-in for the AgdTerminal library's terminal line, which cannot be had here: the text of one
 * line and whether it is a command typed or sent (shown in bold) rather than a reply.
 */
namespace AgdTerminal
{
    public class TerminalLine
    {
        public bool IsCommand { get; set; }

        public string Text { get; set; }
    }
}
