/*
 * Reads commands from standard input and drives the scene with them: Host.Run either steps the
 * engine some frames, sets an input action or the mouse position as a device would, or prints a
 * text picture from Show. Run takes Scene.Current afresh for every line, so a reloaded scene is
 * used from the next command on. A line that no case matches makes Run return false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

// The host: loads the scene, then runs the commands typed on standard input, one a line.
Scene.Load();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (!Host.Run(line))
    {
        Console.WriteLine($"Not a command: '{line}'. Commands: frames N | press ACTION [VALUE] | release ACTION | mouse X Y | show; ACTION is move, jump, fire or restart.");
    }
}

public static class Host
{
    public static bool Run(string line)
    {
        Scene scene = Scene.Current;
        // Empty entries are dropped, so extra spaces do no harm. Each pattern needs the exact word
        // count, and a failed guard falls through, so 'press jump x' matches no case.
        switch (line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            case ["frames", var n] when int.TryParse(n, out int frames) && frames >= 0:
                for (int i = 0; i < frames; i++) { Engine.Frame(); }
                return true;
            // Action names must be the lowercase keys of Scene.Actions, so 'press Jump' fails.
            case ["press", var action] when scene.Actions.ContainsKey(action):
                scene.Actions[action].Set(1f);
                return true;
            case ["press", var action, var v] when scene.Actions.ContainsKey(action) && Number(v, out float value):
                scene.Actions[action].Set(value);
                return true;
            case ["release", var action] when scene.Actions.ContainsKey(action):
                scene.Actions[action].Set(0f);
                return true;
            case ["mouse", var x, var y] when Number(x, out float mouseX) && Number(y, out float mouseY):
                Mouse.current.position.value = new(mouseX, mouseY);
                return true;
            case ["show"]:
                Console.Write(Show(scene));
                return true;
        }
        return false;
    }

    static bool Number(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Flooring keeps negative points in the right cell: x = -0.5 gives cell -1, where a cast would
    /// give 0.
    /// </summary>
    static (int, int) Cell(Vector2 p) => (Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y));

    /// <summary>
    /// What a player would see: the tiles in the camera's view with the player '@', coins 'o', hazards '^',
    /// entrance 'E' and exit 'X', then the player, weapon, HUD, hub and parallax layer.
    /// </summary>
    public static string Show(Scene s)
    {
        Dictionary<(int, int), char> marks = new();
        foreach (Transform child in s.RoomObjects)
        {
            char mark = child.GetComponent<DifficultyObject>() ? '^' : child.name switch { "Coin" => 'o', "Entrance" => 'E', "Exit" => 'X', _ => ' ' };
            if (mark != ' ' && child.GetComponent<Trigger>().Active) { marks[Cell(child.position)] = mark; }
        }
        PlayerController player = s.Player;
        // Half a unit up keeps '@' out of the floor row when y sits just under a whole number:
        // -8.01 would floor to -9, but -7.51 floors to -8.
        marks[Cell(player.transform.position + Vector3.up * 0.5f)] = '@';

        StringBuilder text = new();
        // With the camera at (0, -5), size 8 and a 640 by 480 screen, low is about (-10.67, -13)
        // and high about (10.67, 3).
        Vector3 low = s.Camera.ScreenToWorldPoint(Vector2.zero), high = s.Camera.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
        // The 0.001 skips the row that only touches the top edge, so high.y = 3 starts at row 2.
        for (int y = Mathf.FloorToInt(high.y - 0.001f); y >= Mathf.FloorToInt(low.y); y--)
        {
            for (int x = Mathf.FloorToInt(low.x); x < high.x; x++)
            {
                Vector3Int cell = new(x, y, 0);
                // A mark wins over tiles and ground wins over liquid; a tile shows the first
                // letter of its name.
                text.Append(marks.TryGetValue((x, y), out char mark) ? mark : (s.Ground.GetTile(cell) ?? s.Liquid.GetTile(cell))?.name[0] ?? '.');
            }
            text.AppendLine();
        }
        Rigidbody2D body = player.GetComponent<Rigidbody2D>();
        text.AppendLine($"player {player.transform.position} velocity {body.velocity} grounded {player.Grounded} swimming {player.IsSwimming} sprite {s.PlayerSprite.sprite?.name} flipX {s.PlayerSprite.flipX}");
        text.AppendLine($"weapon angle {s.Weapon.transform.eulerAngles.z:F0} sprite {s.WeaponSprite.sprite?.name} flipY {s.WeaponSprite.flipY}");
        text.AppendLine($"coins {s.Coins.text} depth {s.Depth.text} hearts {s.Hearts.Count(h => h.enabled)} health bar alpha {s.Health.alpha}");
        text.AppendLine($"hub best coins {s.BestCoins.text} best depth {s.BestDepth.text}");
        text.AppendLine($"parallax {s.Parallax.transform.position}");
        return text.ToString();
    }
}
