/*
 * List entry pairing display text with a reset flag; ToString shows the text.
 */
namespace Client.Controls
{
    public class FirmwareListItem
    {
        public string Text { get; set; }

        public bool ShouldReset { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
