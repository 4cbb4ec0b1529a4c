using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using HeightmapCollision;
using VirtualPad;

namespace HeightmapCollision.Tests
{
    /// <summary>
    /// Runs HeightmapCollisionGame as Program does, with the virtual controller as its first pad and
    /// a script that runs inside the game's update loop: the script yields a condition to wait for
    /// (Func&lt;bool&gt;), a number of seconds (double), a number of frames (int) or a script to run
    /// first (IEnumerable&lt;object&gt;), and checks the
    /// game with xunit asserts. Saves go to a new temporary folder. MonoGame cannot start a
    /// second game in one process, so each test runs its script in a process of its own.
    /// </summary>
    public sealed class GameDriver : DrawableGameComponent
    {
        const double Timeout = 100;

        public new readonly HeightmapCollisionGame Game;
        public readonly VirtualController Pad;
        public readonly string SaveFolder;
        Stack<IEnumerator<object>> m_Script = new Stack<IEnumerator<object>>();
        Func<bool> m_WaitFor;
        double m_WaitSeconds;
        int m_WaitFrames;
        double m_Elapsed;
        Exception m_Failure;

        GameDriver(HeightmapCollisionGame game, string saveFolder, Func<GameDriver, IEnumerable<object>> script) : base(game)
        {
            Game = game;
            SaveFolder = saveFolder;
            Pad = new VirtualController(game);
            m_Script.Push(script(this).GetEnumerator());
        }

        /// <summary>
        /// Runs the script, a static method, in a new process of this assembly (see Main), and
        /// fails with that process's output when the script fails.
        /// </summary>
        public static void Run(Func<GameDriver, IEnumerable<object>> script, string saveFolder = null)
        {
            saveFolder = saveFolder ?? NewSaveFolder();
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(typeof(GameDriver).Assembly.Location);
            start.ArgumentList.Add(script.Method.DeclaringType.FullName);
            start.ArgumentList.Add(script.Method.Name);
            start.ArgumentList.Add(saveFolder);
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit((int)(Timeout + 30) * 1000))
                    process.Kill();
                Assert.True(process.HasExited && process.ExitCode == 0, output + error.Result);
            }
        }

        static int Main(string[] args)
        {
            TextWriter console = Console.Out;
            Console.SetOut(Output);
            MethodInfo method = Type.GetType(args[0]).GetMethod(args[1], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                RunHere((Func<GameDriver, IEnumerable<object>>)method.CreateDelegate(typeof(Func<GameDriver, IEnumerable<object>>)), args[2]);
                return 0;
            }
            catch (Exception e)
            {
                console.WriteLine(Output.ToString());
                console.WriteLine(e);
                return 1;
            }
        }

        /// <summary>
        /// What the game has written to the console (its message boxes).
        /// </summary>
        public static readonly StringWriter Output = new StringWriter();

        /// <summary>
        /// The save file of player one in saveFolder, as EasyStorage and the game name it.
        /// </summary>
        public static string SaveFile(string saveFolder)
        {
            return Path.Combine(saveFolder, "Player1", "MazeGame_Save", "MazeGame_gameData");
        }

        static void RunHere(Func<GameDriver, IEnumerable<object>> script, string saveFolder)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", saveFolder);
            using (HeightmapCollisionGame game = new HeightmapCollisionGame())
            {
                GameDriver driver = new GameDriver(game, saveFolder, script);
                game.Components.Add(driver.Pad);
                game.Components.Add(driver);
                game.Run();
                if (driver.m_Failure != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(driver.m_Failure).Throw();
            }
        }

        public static string NewSaveFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "maze-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public override void Update(GameTime gameTime)
        {
            if (m_Failure != null)
                return;
            double dt = gameTime.ElapsedGameTime.TotalSeconds;
            m_Elapsed += dt;
            try
            {
                if (m_Elapsed > Timeout)
                    throw new TimeoutException("The script did not finish within " + Timeout + " s");
                if (m_WaitFor != null && !m_WaitFor())
                    return;
                m_WaitFor = null;
                if (m_WaitSeconds > 0)
                {
                    m_WaitSeconds -= dt;
                    return;
                }
                if (m_WaitFrames > 0)
                {
                    m_WaitFrames--;
                    return;
                }
                object current;
                do
                {
                    while (!m_Script.Peek().MoveNext())
                    {
                        m_Script.Pop();
                        if (m_Script.Count == 0)
                        {
                            Game.Exit();
                            return;
                        }
                    }
                    current = m_Script.Peek().Current;
                    if (current is IEnumerable<object>)
                        m_Script.Push(((IEnumerable<object>)current).GetEnumerator());
                }
                while (current is IEnumerable<object>);
                if (current is Func<bool>)
                    m_WaitFor = (Func<bool>)current;
                else if (current is double)
                    m_WaitSeconds = (double)current;
                else if (current is int)
                    m_WaitFrames = (int)current;
            }
            catch (Exception e)
            {
                m_Failure = e;
                Game.Exit();
            }
        }

        /// <summary>
        /// Presses a pad button for two updates once the game sees it, then lets it go. SDL reads
        /// the pad between ticks, and a slow tick runs several updates in a row.
        /// </summary>
        public IEnumerable<object> Press(int button)
        {
            Pad.SetButton(button, true);
            yield return (Func<bool>)(() => IsPressed(button));
            yield return 2;
            Pad.SetButton(button, false);
            yield return (Func<bool>)(() => !IsPressed(button));
            yield return 2;
        }

        /// <summary>
        /// Presses a D-pad button once the menus' repeat delay has run out, so that it moves them.
        /// </summary>
        public IEnumerable<object> Move(int button)
        {
            yield return (Func<bool>)(() => HeightmapCollisionGame.m_CurDPadDelay <= 0);
            yield return Press(button);
        }

        /// <summary>
        /// Holds a key down or lets it go, as SDL's key events do for MonoGame's keyboard.
        /// </summary>
        public static void SetKey(Keys key, bool down)
        {
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            if (down)
                keys.Add(key);
            else
                keys.Remove(key);
        }

        static bool IsPressed(int button)
        {
            GamePadState pad = GamePad.GetState(PlayerIndex.One);
            switch (button)
            {
                case VirtualController.A: return pad.Buttons.A == ButtonState.Pressed;
                case VirtualController.B: return pad.Buttons.B == ButtonState.Pressed;
                case VirtualController.Back: return pad.Buttons.Back == ButtonState.Pressed;
                case VirtualController.Start: return pad.Buttons.Start == ButtonState.Pressed;
                case VirtualController.DPadUp: return pad.DPad.Up == ButtonState.Pressed;
                case VirtualController.DPadDown: return pad.DPad.Down == ButtonState.Pressed;
                case VirtualController.DPadLeft: return pad.DPad.Left == ButtonState.Pressed;
                default: return pad.DPad.Right == ButtonState.Pressed;
            }
        }

        /// <summary>
        /// From the start: waits out the splash, then presses Start until the title menu shows,
        /// and waits for the fade-in, during which the menu takes no input.
        /// </summary>
        public IEnumerable<object> ToTitleMenu()
        {
            while (Game.m_MenuState != HeightmapCollisionGame.MenuState.Title)
            {
                yield return Press(VirtualController.Start);
            }
            yield return (Func<bool>)(() => Get<float>("m_CurFadeTime") <= 0);
        }

        /// <summary>
        /// From the start to the ball on the title map by New Game, once the fade-in is over.
        /// </summary>
        public IEnumerable<object> ToNewGame()
        {
            yield return ToTitleMenu();
            yield return Press(VirtualController.A);
            yield return (Func<bool>)(() => Get<float>("m_CurFadeTime") <= 0);
        }

        /// <summary>
        /// Called as the game draws its components, before its HUD (which clears the tip and the
        /// star info once drawn).
        /// </summary>
        public Action OnDraw;

        public override void Draw(GameTime gameTime)
        {
            if (OnDraw != null)
                OnDraw();
        }

        /// <summary>
        /// Moves the ball to position at once, as if it had always been there.
        /// </summary>
        public void PlaceBall(Vector3 position)
        {
            Game.Player.Position = position;
            Game.Player.NextPosition = position;
        }

        /// <summary>
        /// Holds the left stick at (x, y), y up, for the given seconds, then lets it go.
        /// </summary>
        public IEnumerable<object> Roll(float x, float y, double seconds)
        {
            Pad.SetAxis(VirtualController.LeftX, x);
            Pad.SetAxis(VirtualController.LeftY, -y);
            yield return (Func<bool>)(() => GamePad.GetState(PlayerIndex.One).ThumbSticks.Left != Vector2.Zero);
            yield return seconds;
            Pad.SetAxis(VirtualController.LeftX, 0);
            Pad.SetAxis(VirtualController.LeftY, 0);
            yield return (Func<bool>)(() => GamePad.GetState(PlayerIndex.One).ThumbSticks.Left == Vector2.Zero);
            yield return 2;
        }

        /// <summary>
        /// Moves the open menu's cursor down to the entry (a held press may move it twice, so
        /// it goes round until it is there), then accepts it with A.
        /// </summary>
        public IEnumerable<object> Choose(int entry)
        {
            Menu menu = Get<Dictionary<HeightmapCollisionGame.MenuState, Menu>>("m_Menus")[Game.m_MenuState];
            while (menu.m_CurActive != entry)
                yield return Move(VirtualController.DPadDown);
            yield return Press(VirtualController.A);
        }

        /// <summary>
        /// Loads a level through the game and waits for its fade-in to end.
        /// </summary>
        public IEnumerable<object> LoadLevel(string name)
        {
            Game.RequestLevelLoad(name);
            yield return (Func<bool>)(() => Game.CurrentLevel.Name == name && Get<float>("m_CurFadeTime") <= 0);
        }

        public T Get<T>(string field)
        {
            return (T)FieldOf(field).GetValue(Game);
        }

        public void Set(string field, object value)
        {
            FieldOf(field).SetValue(Game, value);
        }

        static FieldInfo FieldOf(string name)
        {
            return typeof(HeightmapCollisionGame).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        }
    }
}
