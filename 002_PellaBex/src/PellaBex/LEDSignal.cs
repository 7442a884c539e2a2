namespace PellaBex
{
    /// <summary>
    /// An LED command: which colour and whether it is on or off.
    /// </summary>
    public class LEDSignal
    {
        public LEDSignal(LED_Colour colour, LED_State state)
        {
            targetColour = colour;
            targetState = state;
        }

        public LED_Colour targetColour;
        public LED_State targetState;
    }
}
