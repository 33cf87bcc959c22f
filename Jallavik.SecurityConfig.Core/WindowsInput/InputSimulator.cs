namespace WindowsInput
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sends key strokes to the window that has the focus.
    /// </summary>
    public static class InputSimulator
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint numberOfInputs, INPUT[] inputs, int sizeOfInputStructure);

        /// <summary>
        /// Presses and releases the key.
        /// </summary>
        public static void SimulateKeyPress(VirtualKeyCode keyCode)
        {
            INPUT down = new INPUT { Type = (uint)InputType.KEYBOARD };
            down.Data.Keyboard = new KEYBDINPUT { Vk = (ushort)keyCode };
            INPUT up = down;
            up.Data.Keyboard.Flags = (uint)KeyboardFlag.KEYUP;
            SendInput(2, new[] { down, up }, Marshal.SizeOf(typeof(INPUT)));
        }
    }

    /// <summary>
    /// the virtual-key codes of the keys that are pressed
    /// </summary>
    public enum VirtualKeyCode : ushort
    {
        TAB = 0x09,
        RETURN = 0x0D,
        VK_A = 0x41,
        VK_I = 0x49,
        VK_J = 0x4A,
        VK_K = 0x4B,
        VK_L = 0x4C,
        VK_V = 0x56
    }

    /// <summary>
    /// the mouse, keyboard or hardware data of an <see cref="INPUT"/>, which share their memory
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct MOUSEKEYBDHARDWAREINPUT
    {
        [FieldOffset(0)]
        public MOUSEINPUT Mouse;

        [FieldOffset(0)]
        public KEYBDINPUT Keyboard;

        [FieldOffset(0)]
        public HARDWAREINPUT Hardware;
    }
}
