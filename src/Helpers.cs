public static class Helpers
{
    // Unpacks what PLAYER_PlayerScript.SendControls packed: bit i is control i.
    public static bool[] DeserializeUint(uint value)
    {
        bool[] bits = new bool[32];
        for (int i = 0; i < 32; i++) { bits[i] = ((value >> i) & 1) == 1; }
        return bits;
    }
}
