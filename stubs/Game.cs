// Stand-in for the game and its C64 emulator, which are another program and are not part of this
// project. It only shows that setup unpacked and started it, and in which folder.
using System;

static class Game {
    static void Main() {
        Console.WriteLine("Sytatia spielen (stand-in) runs in " + Environment.CurrentDirectory);
    }
}
