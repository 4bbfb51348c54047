/*
 * Empty model with only a parameterless constructor; it carries no data.
 */
namespace Client.Models
{
    public class Firmware
    {
        public Firmware() { }
    }
}
