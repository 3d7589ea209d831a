/*
 * Runs the whole game as one state machine in Update and Draw, moving through loading, title,
 * help, highscores and playing. FadeTo only records a target state. FadeScreen, called from Draw,
 * switches State once the screen is black and runs Init_Title, Highscores_Init or Init_Level.
 * Update skips all logic while a fade or an error box is active. During play, per-frame methods
 * move shared entity lists that also feed collisions, scoring and effects. Check_Profile, LoadData
 * and SaveData drive the profile sign-in and save-file handshake, with SaveGameRequested acting as
 * a frame countdown before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;

namespace Drop_Zone
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Root object that XmlSerializer writes to and reads from the save file. Load_Set copies
        /// its entries into Score, and Save_Set refreshes it from Score just before SaveData
        /// serializes it.
        /// </summary>
        [Serializable]
        public class SaveGameData
        {
            /// <summary>
            /// Init_Game fills each slot. After LoadData deserializes, savegamedata is a new object
            /// whose array comes from the file.
            /// </summary>
            public score[] Score = new score[10];
        }

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Scratch pad state shared by every input method; it holds whichever pad was read most
        /// recently in the frame.
        /// </summary>
        GamePadState Control;
        /// <summary>
        /// State selects the branch Update and Draw take. TargetState holds the state FadeScreen
        /// switches to when the fade-out reaches full black.
        /// </summary>
        state State = state.Load, TargetState;
        /// <summary>
        /// Pending message box request filled by Error_Call and consumed by Error_Show. While its
        /// Show flag is set, Update runs no game logic.
        /// </summary>
        error Error = new error();

        SpriteFont Font, Font_Large;
        Texture2D image_help, image_box, image_lock, image_control_ls, image_smoke;
        Texture2D image_dynamite, image_spark, image_light, image_control_a, image_control_b, image_control_x, image_control_y, image_control_back;      
        Texture2D image_explosion, image_star, image_spotlight, image_cannon_base, image_cannon_turret;
        Texture2D image_parachute, image_man, image_bullet, image_helicopter, image_rotor, image_foreground, image_cloud;
        Texture2D image_dropzone, image_lyrics;
        Texture2D image_highscores;
        Texture2D image_unlock;
        Texture2D[] image_backdrop = new Texture2D[1];
        Texture2D[] image_man_p = new Texture2D[10];

        /// <summary>
        /// The *_Pressed flags are edge latches. Each is set when its button press is handled and
        /// cleared once the button reads Released, so holding a button acts only once.
        /// </summary>
        bool Back_Pressed, LS_Pressed, A_Pressed, B_Pressed, Start_Pressed, Game_Over, Pause, Game_Over_Confirmed;
        bool Press_Start = true, Music_Is_On = true;
        /// <summary>
        /// Uses_Data gates Check_Profile. Signed_In, StorageDeviceSelected and DataLoaded track the
        /// sign-in and storage handshake, which must complete before the main menu is drawn or
        /// accepts input.
        /// </summary>
        bool Uses_Data = true, DataLoaded, New_Highscore, Highscore_Entered, Signed_In, StorageDeviceSelected = false;

        StorageDevice storagedevice;
        /// <summary>
        /// iasyncresult is the storage selector result, which SaveData also checks. Keyboard_Result
        /// is the pending highscore name entry and is null when none is open.
        /// </summary>
        IAsyncResult iasyncresult, Keyboard_Result;
        FileStream filestream;
        StorageContainer container;
        SaveGameData savegamedata = new SaveGameData();
        string File_Name = "DropZone_Save";
        /// <summary>
        /// Frame countdown. End_Game and LoadData set it to 120, and Update decrements it, calling
        /// SaveData when it reads 1. Draw shows the SAVING panel for any nonzero value.
        /// </summary>
        int SaveGameRequested;
        /// <summary>
        /// Gamertag captured at first sign-in. Check_Profile compares it with the current profile
        /// to notice a profile switch on the primary pad.
        /// </summary>
        string Primary_Player_Name;

        AudioEngine MyAudioEngine;
        WaveBank MyWaveBank;
        SoundBank MySoundBank;
        /// <summary>
        /// Current cue. Play_Music replaces it with the next playlist track whenever it is not
        /// playing.
        /// </summary>
        Cue Music;
        string[] Tracks = { "track0", "track1", "track2", "track3", "track4", "track5" };
        /// <summary>
        /// Index into Playlist of the next track to start; it wraps back to 0 after the last one.
        /// </summary>
        int Track;
        List<string> Playlist;

        /// <summary>
        /// Index of the pad that pressed Start on the title screen. It is cast to PlayerIndex for
        /// all later input, profile, storage and Guide calls.
        /// </summary>
        int Primary_Pad;

        /// <summary>
        /// Ten highscore entries kept in descending Score order. End_Game overwrites the last slot
        /// and re-sorts, so the last entry is the score to beat.
        /// </summary>
        score[] Score = new score[10];
        /// <summary>
        /// Per-row strings and name scales built by Highscores_Init; index i always matches
        /// Score[i].
        /// </summary>
        string[] Highscores_Display = new string[10];
        float[] Highscores_Scale = new float[10];

        /// <summary>
        /// Load_Wait lets three Update calls pass, during which Draw shows LOADING, before assets
        /// load. Fade is the current black overlay alpha from 0 to 255, and FadeTarget is the value
        /// it moves toward.
        /// </summary>
        int Load_Wait = 3, Fade, FadeTarget;
        level_stats Level_Stats = new level_stats();
        cannon Cannon = new cannon();
        backdrop Backdrop = new backdrop();

        List<bullet> Bullet;
        List<helicopter> Helicopter;
        List<man> Man;
        List<shrapnel> Shrapnel;
        List<parachute> Parachute;
        List<smoke> Smoke;
        List<dynamite> Dynamite;
        /// <summary>
        /// Dispatch_Timer counts frames up to Dispatch_Timer_Max. At that point a helicopter spawns
        /// and a new random maximum is drawn.
        /// </summary>
        int Dispatch_Timer, Dispatch_Timer_Max;
        /// <summary>
        /// Every 1800 counted playing frames a star is awarded and the level's difficulty values
        /// step up.
        /// </summary>
        int Level_Timer, Level_Timer_Max = 1800;
        /// <summary>
        /// In trial mode this counts playing frames. At 10800, simulation stops and the unlock
        /// panel is drawn.
        /// </summary>
        int Trial_Timer, Trial_Timer_Max = 10800;

        /// <summary>
        /// One colour per star earned this game. Its Count is the star total stored with a
        /// highscore.
        /// </summary>
        List<Color> Star_Colours;
        List<cloud> Cloud;
        /// <summary>
        /// Pulse is an animation phase for the title prompt scale and the star spin.
        /// Game_Over_Counter ramps from 0 to 120 to fade in the game over overlay.
        /// </summary>
        float Pulse, Game_Over_Counter;

        /// <summary>
        /// Requests a 1280x720 back buffer, which every hard-coded screen coordinate in this class
        /// assumes. It also adds the gamer services component that the Guide and Gamer calls depend
        /// on.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";

            Components.Add(new GamerServicesComponent(this));
        }


        /// <summary>
        /// Creates the XACT engine and banks from the content folder. It preloads the first track's
        /// cue so that Music is non-null when Play_Music first tests IsPlaying.
        /// </summary>
        protected override void Initialize()
        {
            MyAudioEngine = new AudioEngine("Content\\audio.xgs");
            MyWaveBank = new WaveBank(MyAudioEngine, "Content\\Wave Bank.xwb");
            MySoundBank = new SoundBank(MyAudioEngine, "Content\\Sound Bank.xsb");

            Music = MySoundBank.GetCue(Tracks[0]);

            base.Initialize();
        }


        /// <summary>
        /// Only the small font is loaded here, since it is needed to draw LOADING; Load fetches
        /// everything else later.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            Font = Content.Load<SpriteFont>("Font");
        }


        protected override void UnloadContent()
        {
        }


        /// <summary>
        /// One frame of logic. A queued error box blocks everything, and otherwise game logic runs
        /// only when no fade is under way and the Guide is hidden. Music and the audio engine are
        /// updated every frame regardless.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Starts or polls the message box for a request queued by Error_Call.
            if (Error.Show) Error_Show();

            if (!Error.Show && !Guide.IsVisible)
            {
                // Input is ignored for the whole fade. The state switch itself happens in
                // FadeScreen during Draw.
                if (Fade == 0 && FadeTarget == 0)
                {
                    // Runs before the state handler, so a lost sign-in or removed storage device
                    // is seen before any menu input is taken.
                    Check_Profile();

                    if (State == state.Load) Load();
                    else if (State == state.Title) { Title(); Cloud_Move(); }
                    else if (State == state.Highscores) Highscores_Nav();
                    else if (State == state.Help) Help();
                    else
                    {
                        // Playing branch. Simulation runs when unpaused, and after game over
                        // End_Game and the effects keep running even if Pause is set.
                        if (!Pause || Game_Over)
                        {
                            if (!Game_Over)
                            {
                                // At the trial limit the world freezes, but the trial check below
                                // still runs.
                                if (Trial_Timer < Trial_Timer_Max)
                                {
                                    // Input runs first so a bullet fired this frame moves at once.
                                    // Bullet hits are resolved before men and helicopters move,
                                    // and new helicopters spawn after movement.
                                    Input_Playing();
                                    Bullet_Move();
                                    Helicopter_Move();
                                    Man_Move();
                                    Parachute_Move();
                                    Dynamite_Move();
                                    Dispatch();
                                    Timer_Update();
                                    Backdrop_Move();
                                }

                                // In trial mode the timer ticks every playing frame. At the limit
                                // the game pauses, which sends later frames to the unlock prompt
                                // branch below.
                                if (Guide.IsTrialMode)
                                {
                                    if (Trial_Timer < Trial_Timer_Max) Trial_Timer++;
                                    else if (!Pause) Pause = true;
                                }
                            }
                            else End_Game();

                            // Smoke and shrapnel keep moving after game over so the cannon
                            // explosion can play out.
                            Smoke_Move();
                            Shrapnel_Move();
                        }
                        else
                        {
                            // Once the game is no longer in trial mode, the timer is cleared so
                            // the unlock screen gives way to the normal pause screen.
                            if (!Guide.IsTrialMode) Trial_Timer = 0;
                            if (Trial_Timer < Trial_Timer_Max) UnPause();
                            else
                            {
                                // At the trial limit only B, which opens the marketplace, and
                                // Back, which returns to the title, are read.
                                Control = GamePad.GetState((PlayerIndex)Primary_Pad);

                                if (Control.Buttons.B == ButtonState.Released) B_Pressed = false;
                                if (Control.Buttons.Back == ButtonState.Released) Back_Pressed = false;

                                if (Control.Buttons.B == ButtonState.Pressed)
                                {
                                    if (!B_Pressed)
                                    {
                                        // The marketplace requires a profile on this pad that is
                                        // signed in to LIVE and allowed to purchase. Otherwise an
                                        // explanatory message box is queued.
                                        if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive &&
                                           Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                                        {
                                            MySoundBank.PlayCue("click");
                                            Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                                        }
                                        else
                                        {
                                            Error_Call(Primary_Pad, "MESSAGE FOR PLAYER " + (Primary_Pad + 1).ToString(), "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.", new List<string>() { "Ok" }, MessageBoxIcon.Alert);
                                        }

                                        B_Pressed = true;
                                    }
                                }
                                else if (Control.Buttons.Back == ButtonState.Pressed)
                                {
                                    if (!Back_Pressed)
                                    {
                                        FadeTo(state.Title);
                                        MySoundBank.PlayCue("click");
                                        Back_Pressed = true;
                                    }
                                }
                            }
                        }
                    }

                    // The save runs on the call that finds 1. A value set to 120 is therefore
                    // written 119 counted frames later, and counting pauses during fades because
                    // this block is skipped.
                    if (SaveGameRequested > 0)
                    {
                        if (SaveGameRequested == 1) SaveData();
                        SaveGameRequested--;
                    }
                }
            }

            // Opening the Guide pauses an active game even on frames whose logic was skipped.
            if (Guide.IsVisible && State == state.Playing && !Game_Over && !Pause) Pause = true;
            // Skipped during Load because Playlist is only built by Init_Title.
            if (State != state.Load) Play_Music();
            MyAudioEngine.Update();
            base.Update(gameTime);
        }


        /// <summary>
        /// Draws the current State in a single deferred, non-premultiplied batch, then overlays the
        /// SAVING or LOADING panels and the fade rectangle. FadeScreen is called from here, so
        /// state switches and their init methods run during Draw.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            if (State == state.Load) spriteBatch.DrawString(Font, "LOADING", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("LOADING").X / 2, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
            else if (State == state.Title)
            {
                spriteBatch.Draw(image_backdrop[0], Vector2.Zero, Color.SkyBlue);
                Cloud_Draw();
                spriteBatch.Draw(image_dropzone, new Vector2(640, 300), null, Color.White, 0, new Vector2(image_dropzone.Width / 2, image_dropzone.Height / 2), 1, SpriteEffects.None, 0);

                // The prompt's scale wobbles by ±0.05 around 0.75 as Pulse advances.
                if (Press_Start) spriteBatch.DrawString(Font, "PRESS START", new Vector2(640, 375), Color.Black, 0, new Vector2(Font.MeasureString("PRESS START").X / 2, Font.MeasureString("0").Y / 2), 0.75f + (float)Math.Sin(Pulse) / 20, SpriteEffects.None, 0);
                else if (Signed_In && DataLoaded && SaveGameRequested == 0) Draw_Main_Menu();

                spriteBatch.Draw(image_control_back, new Vector2(128, 648 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
                // After Start, Back returns the title to the press-start prompt, so the label
                // changes from EXIT to NEW PROFILE.
                if (Press_Start) spriteBatch.DrawString(Font, "EXIT", new Vector2(128 + image_control_back.Width + 5, 648 - image_control_back.Height / 2 + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
                else spriteBatch.DrawString(Font, "NEW PROFILE", new Vector2(128 + image_control_back.Width + 5, 648 - image_control_back.Height / 2 + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
            }
            else if (State == state.Highscores) Highscores_Draw();
            else if (State == state.Help)
            {
                spriteBatch.Draw(image_help, Vector2.Zero, Color.White);
                spriteBatch.Draw(image_control_back, new Vector2(128, 620 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "BACK", new Vector2(128 + image_control_back.Width + 5, 620 - image_control_back.Height / 2 + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
            }
            else
            {
                Backdrop_Draw();

                if (!Game_Over)
                {
                    // The turret pivots at its bottom centre on the base and is rotated by the
                    // snapped Final_Angle.
                    spriteBatch.Draw(image_cannon_turret, new Vector2(640, 610), null, Color.White, MathHelper.ToRadians(Cannon.Final_Angle), new Vector2(image_cannon_turret.Width / 2, image_cannon_turret.Height), 1, SpriteEffects.None, 0);
                    spriteBatch.Draw(image_cannon_base, new Vector2(640, 593), null, Color.White, 0, new Vector2(image_cannon_base.Width / 2, 0), 1, SpriteEffects.None, 0);
                }
                if (!Game_Over) spriteBatch.DrawString(Font, Cannon.Life.ToString(), new Vector2(640, 621), Color.White, 0, new Vector2(Font.MeasureString(Cannon.Life.ToString()).X / 2, Font.MeasureString("0").Y / 2), 0.65f, SpriteEffects.None, 0);

                // Stars are laid out 24 per row from (160,72). For i = 25, i/24f - i/24 is about
                // 0.0417, which times 24 gives column 1, and i/24 = 1 gives row 1.
                for (int i = 0; i < Star_Colours.Count; i++)
                {
                    spriteBatch.Draw(image_star, new Vector2(160 + image_star.Width / 2 + (i / 24f - i / 24) * 24f * image_star.Width, 72 + image_star.Height / 2 + i / 24 * image_star.Height), null, Star_Colours[i], MathHelper.ToRadians(Pulse), new Vector2(image_star.Width / 2, image_star.Height / 2), 1, SpriteEffects.None, 0);
                }

                Bullet_Draw();
                Man_Draw();
                Helicopter_Draw();
                Smoke_Draw();
                Shrapnel_Draw();
                Parachute_Draw();
                Dynamite_Draw();

                spriteBatch.Draw(image_foreground, Vector2.Zero, Color.White);
                spriteBatch.DrawString(Font, Cannon.Score_Display, new Vector2(640, 625), Color.LightGreen, 0, new Vector2(Font.MeasureString(Cannon.Score_Display).X / 2, 0), 0.75f, SpriteEffects.None, 0);

                if (Game_Over)
                {
                    // Over 120 frames of Game_Over_Counter the light fades in while GAME OVER
                    // shrinks from scale 2 to 0.75 and becomes opaque.
                    spriteBatch.Draw(image_light, new Vector2(640, 360), null, Color.Lerp(new Color(255, 255, 255, 0), Color.White, Game_Over_Counter / 120), 0, new Vector2(image_light.Width / 2, image_light.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font_Large, "GAME OVER", new Vector2(640, 360), new Color(0, 0, 0, (int)MathHelper.Lerp(0, 255, Game_Over_Counter / 120)), 0, new Vector2(Font_Large.MeasureString("GAME OVER").X / 2, Font.MeasureString("0").Y / 2), MathHelper.Lerp(2, 0.75f, Game_Over_Counter / 120), SpriteEffects.None, 0);
                }

                if (!Game_Over)
                {
                    // The A icon doubles as the special-mode meter. It shakes in white when ready,
                    // shrinks with Hell_Counter/600 while active, and otherwise grows with
                    // Hell_Score/1000 as it charges.
                    spriteBatch.Draw(image_control_a, new Vector2(640, 110), null, Color.Black, 0, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), 1, SpriteEffects.None, 0);
                    if (Cannon.Hell_Ready) spriteBatch.Draw(image_control_a, new Vector2(640, 110) + new Vector2(MyMath.GetRandomInteger(-3, 3), MyMath.GetRandomInteger(-3, 3)), null, Color.White, 0, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), 1, SpriteEffects.None, 0);
                    else
                    {
                        if (Cannon.Hell_Counter > 0)
                        {
                            spriteBatch.Draw(image_control_a, new Vector2(640, 110), null, Color.White, 0, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), MathHelper.Lerp(0, 1, Cannon.Hell_Counter / 600f), SpriteEffects.None, 0);
                            spriteBatch.Draw(image_control_a, new Vector2(640, 110), null, new Color(0, 0, 0, 128), 0, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), MathHelper.Lerp(0, 1, Cannon.Hell_Counter / 600f), SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.Draw(image_control_a, new Vector2(640, 110), null, Color.White, 0, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), MathHelper.Lerp(0, 1, Cannon.Hell_Score / 1000f), SpriteEffects.None, 0);
                            spriteBatch.Draw(image_control_a, new Vector2(640, 110), null, new Color(0, 0, 0, 128), 0, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), MathHelper.Lerp(0, 1, Cannon.Hell_Score / 1000f), SpriteEffects.None, 0);
                        }
                    }
                }
                else spriteBatch.Draw(image_control_a, new Vector2(640, 410), null, Color.Lerp(new Color(255, 255, 255, 0), Color.White, Game_Over_Counter / 120), 0, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), 1, SpriteEffects.None, 0);

                if (Pause)
                {
                    spriteBatch.Draw(image_light, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_light.Width / 2, image_light.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font_Large, "PAUSE", new Vector2(640, 360), Color.Black, 0, new Vector2(Font_Large.MeasureString("PAUSE").X / 2, Font_Large.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
                }

                // Update stops incrementing at the limit, so the unlock panel stays up until the
                // trial ends or the player leaves.
                if (Trial_Timer == Trial_Timer_Max)
                {
                    spriteBatch.Draw(image_lyrics, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_lyrics.Width / 2, image_lyrics.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.Draw(image_unlock, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_unlock.Width / 2, image_unlock.Height / 2), 1, SpriteEffects.None, 0);
                }

                if (Trial_Timer >= Trial_Timer_Max)
                {
                    spriteBatch.Draw(image_control_back, new Vector2(128, 620 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.DrawString(Font, "QUIT", new Vector2(128 + image_control_back.Width + 5, 620 - image_control_back.Height / 2 + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
                }

                // This is the normal pause prompt, right-aligned with a mirrored back icon. It is
                // hidden at the trial limit, where QUIT is shown instead.
                if (Pause && Trial_Timer < Trial_Timer_Max)
                {
                    spriteBatch.Draw(image_control_back, new Vector2(1152 - image_control_back.Width, 620 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.FlipHorizontally, 0);
                    spriteBatch.DrawString(Font, "UNPAUSE", new Vector2(1152 - image_control_back.Width - 5 - Font.MeasureString("UNPAUSE").X * 0.7f, 620 - image_control_back.Height / 2 + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.7f, SpriteEffects.None, 0);
                }
            }

            if (SaveGameRequested > 0)
            {
                spriteBatch.Draw(image_lyrics, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_lyrics.Width / 2, image_lyrics.Height / 2), 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "SAVING", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("SAVING").X / 2, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            }

            // Shown from the moment Start is pressed until LoadData marks the save data as loaded.
            if (!Press_Start && !DataLoaded)
            {
                spriteBatch.Draw(image_lyrics, new Vector2(640, 360), null, Color.White, 0, new Vector2(image_lyrics.Width / 2, image_lyrics.Height / 2), 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "LOADING", new Vector2(640, 360), Color.White, 0, new Vector2(Font.MeasureString("LOADING").X / 2, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            }

            // FadeScreen advances the fade first, so the box below is drawn with this frame's
            // alpha.
            FadeScreen();
            if (Fade > 0) spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, Fade));

            spriteBatch.End();
            base.Draw(gameTime);
        }


        /// <summary>
        /// Waits until Load_Wait reaches zero, then loads every remaining texture and the large
        /// font in one call. It then allocates empty score entries and starts the fade to the
        /// title.
        /// </summary>
        void Load()
        {
            if (Load_Wait > 0) Load_Wait--;

            // Load is not called during the fade FadeTo starts, so this block is not re-entered
            // before State becomes Title.
            if (Load_Wait == 0)
            {
                Font_Large = Content.Load<SpriteFont>("Font_Large");
                image_help = Content.Load<Texture2D>("help");
                image_box = Content.Load<Texture2D>("box");
                image_control_a = Content.Load<Texture2D>("control_a");
                image_control_b = Content.Load<Texture2D>("control_b");
                image_control_x = Content.Load<Texture2D>("control_x");
                image_control_y = Content.Load<Texture2D>("control_y");
                image_control_ls = Content.Load<Texture2D>("control_ls");
                image_control_back = Content.Load<Texture2D>("back");
                image_lock = Content.Load<Texture2D>("lock");
                image_cannon_base = Content.Load<Texture2D>("cannon_base");
                image_cannon_turret = Content.Load<Texture2D>("cannon_turret");
                image_bullet = Content.Load<Texture2D>("bullet");
                image_parachute = Content.Load<Texture2D>("parachute");
                image_man = Content.Load<Texture2D>("man");
                image_helicopter = Content.Load<Texture2D>("helicopter");
                image_rotor = Content.Load<Texture2D>("rotor");
                image_smoke = Content.Load<Texture2D>("smoke");
                image_dynamite = Content.Load<Texture2D>("dynamite");
                image_spark = Content.Load<Texture2D>("spark");
                image_explosion = Content.Load<Texture2D>("explosion");
                image_star = Content.Load<Texture2D>("star");
                image_foreground = Content.Load<Texture2D>("foreground");
                image_spotlight = Content.Load<Texture2D>("spotlight");
                image_light = Content.Load<Texture2D>("light");
                image_cloud = Content.Load<Texture2D>("cloud");
                image_dropzone = Content.Load<Texture2D>("dropzone");
                image_lyrics = Content.Load<Texture2D>("lyrics");
                image_highscores = Content.Load<Texture2D>("highscores");
                image_unlock = Content.Load<Texture2D>("unlock");

                // Backdrop assets are numbered from 1 and man pieces from 0. The array lengths
                // decide how many are loaded: one backdrop and ten pieces.
                for (int i = 0; i < image_backdrop.Length; i++) image_backdrop[i] = Content.Load<Texture2D>("backdrop" + (i + 1).ToString());
                for (int i = 0; i < image_man_p.Length; i++) image_man_p[i] = Content.Load<Texture2D>("man_p" + i.ToString());

                Init_Game();
                FadeTo(state.Title);
            }
        }


        /// <summary>
        /// Allocates a fresh entry object in each slot of both Score and the save data. Their
        /// values stay at the score class defaults until CreateData or Load_Set fills them.
        /// </summary>
        void Init_Game()
        {
            for (int i = 0; i < Score.Length; i++)
            {
                Score[i] = new score();
                savegamedata.Score[i] = new score();
            }
        }


        /// <summary>
        /// Called by FadeScreen when entering Title. It sets the frame gap before the first
        /// helicopter of the next game, reshuffles the playlist and rebuilds the clouds.
        /// </summary>
        void Init_Title()
        {
            Dispatch_Timer_Max = 120;
            Create_Playlist();
            Create_Clouds();
            State = state.Title;
        }


        /// <summary>
        /// Before Start, any pad's Start claims the primary pad, B opens the marketplace and Back
        /// exits. After Start, only the primary pad drives the menu, and only once the data is
        /// ready.
        /// </summary>
        void Title()
        {
            if (Press_Start)
            {
                // While any pad still holds Back, for example from leaving another screen,
                // Back_Pressed stays latched so that held press cannot exit the game.
                bool skip_pressing = false;
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Two).Buttons.Back == ButtonState.Pressed ||
                    GamePad.GetState(PlayerIndex.Three).Buttons.Back == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Four).Buttons.Back == ButtonState.Pressed) skip_pressing = true;
                if (!skip_pressing) Back_Pressed = false;

                if (!Back_Pressed)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        Control = GamePad.GetState((PlayerIndex)i);
                        if (Control.Buttons.Start == ButtonState.Pressed)
                        {
                            // Clearing these flags makes Check_Profile redo sign-in and storage
                            // selection for the newly chosen pad.
                            Signed_In = false;
                            DataLoaded = false;
                            StorageDeviceSelected = false;
                            Press_Start = false;
                            Primary_Pad = i;
                            MySoundBank.PlayCue("click");
                            break;
                        }
                        else if (Control.Buttons.B == ButtonState.Pressed && !Guide.IsVisible && Gamer.SignedInGamers[(PlayerIndex)i] != null &&
                            Gamer.SignedInGamers[(PlayerIndex)i].IsSignedInToLive && Gamer.SignedInGamers[(PlayerIndex)i].Privileges.AllowPurchaseContent)
                        {
                            MySoundBank.PlayCue("click");
                            Guide.ShowMarketplace((PlayerIndex)i);
                            break;
                        }
                        else if (Control.Buttons.Back == ButtonState.Pressed) Exit();
                    }
                }

                // Pulse wraps at 360 to stay bounded; Math.Sin reads it as radians.
                Pulse += 0.1f;
                if (Pulse >= 360) Pulse -= 360;
            }
            else
            {
                // Menu input is taken under exactly the conditions that make Draw show the menu.
                if (Signed_In && DataLoaded && SaveGameRequested == 0)
                {
                    Control = GamePad.GetState((PlayerIndex)Primary_Pad);
                    if (Control.Buttons.LeftShoulder == ButtonState.Released) LS_Pressed = false;
                    if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
                    if (Control.Buttons.B == ButtonState.Released) B_Pressed = false;

                    if (Control.Buttons.LeftShoulder == ButtonState.Pressed)
                    {
                        if (!LS_Pressed)
                        {
                            // Turning music off stops the current cue immediately. Turning it on
                            // lets Play_Music start the next track on a following frame.
                            if (Music_Is_On)
                            {
                                Music_Is_On = false;
                                if (Music.IsPlaying) Music.Stop(AudioStopOptions.Immediate);
                            }
                            else Music_Is_On = true;

                            MySoundBank.PlayCue("click");
                            LS_Pressed = true;
                        }
                    }
                    else if (Control.Buttons.A == ButtonState.Pressed)
                    {
                        if (!A_Pressed)
                        {
                            MySoundBank.PlayCue("click");
                            FadeTo(state.Playing);
                            A_Pressed = true;
                        }
                    }
                    else if (Control.Buttons.X == ButtonState.Pressed)
                    {
                        // X and Y have no latch because FadeTo starts a fade, which suppresses
                        // further input until the new state is in place.
                        FadeTo(state.Help);
                        MySoundBank.PlayCue("click");
                    }
                    else if (Control.Buttons.Y == ButtonState.Pressed)
                    {
                        FadeTo(state.Highscores);
                        MySoundBank.PlayCue("click");
                    }
                    else if (Control.Buttons.B == ButtonState.Pressed)
                    {
                        if (!B_Pressed)
                        {
                            // B only acts in trial mode, but the latch is set either way.
                            if (Guide.IsTrialMode)
                            {
                                if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive &&
                                    Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                                {
                                    MySoundBank.PlayCue("click");
                                    Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                                }
                                else
                                {
                                    Error_Call(Primary_Pad, "MESSAGE FOR PLAYER " + (Primary_Pad + 1).ToString(), "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.", new List<string>() { "Ok" }, MessageBoxIcon.Alert);
                                }
                            }

                            B_Pressed = true;
                        }
                    }
                    else if (Control.Buttons.Back == ButtonState.Pressed)
                    {
                        // Back_Pressed is left set, so on the prompt screen the held Back is
                        // ignored until released instead of exiting the game.
                        Press_Start = true;
                        MySoundBank.PlayCue("click");
                        Back_Pressed = true;
                    }
                }
            }
        }

        
        /// <summary>
        /// Called by FadeScreen when entering Playing. It resets the pause, trial and game-over
        /// flags and picks random backdrop and spotlight colours with each channel between 128 and
        /// 255. It then replaces the cannon, level stats and every entity list with fresh ones.
        /// </summary>
        void Init_Level()
        {
            Pause = false;
            Trial_Timer = 0;
            Game_Over_Confirmed = false;

            Backdrop.Color1 = new Color((byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255));
            Backdrop.Color2 = new Color((byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255));
            Backdrop.Spot1 = new Color((byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255));
            Backdrop.Spot2 = new Color((byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255));
            Backdrop.Time = 0;

            Cannon = new cannon();
            Game_Over = false;
            Game_Over_Counter = 0;
            // Adding 0 builds the 00000 score text for the new cannon without changing the score.
            Score_Update_Display(0);
            Dispatch_Timer = 0;

            Level_Timer = 0;
            Level_Stats = new level_stats();
            // Derives the level-0 dispatch, drop and drift values before Dispatch and Man_Create
            // read them.
            Timer_Update_Stats();

            Bullet = new List<bullet>();
            Helicopter = new List<helicopter>();
            Man = new List<man>();
            Shrapnel = new List<shrapnel>();
            Parachute = new List<parachute>();
            Smoke = new List<smoke>();
            Dynamite = new List<dynamite>();
            Star_Colours = new List<Color>();

            State = state.Playing;
        }


        /// <summary>
        /// Handles the primary pad each playing frame. A disconnect queues a message, Back leaves
        /// for the title, Start pauses, the left stick turns the cannon, the triggers fire, and A
        /// starts the special mode when it is ready.
        /// </summary>
        void Input_Playing()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);

            if (!Control.IsConnected)
            {
                Error_Call(Primary_Pad, "CONTROLLER " + (Primary_Pad + 1).ToString() + " DISCONNECTED", "Your Xbox 360 Controller has become disconnected!", new List<string>() { "Ok" }, MessageBoxIcon.Alert);
            }

            if (Control.Buttons.Back == ButtonState.Released) Back_Pressed = false;
            if (Control.Buttons.Back == ButtonState.Pressed && !Back_Pressed)
            {
                FadeTo(state.Title);
                MySoundBank.PlayCue("click");
                Back_Pressed = true;
            }

            if (Control.Buttons.Start == ButtonState.Released) Start_Pressed = false;
            if (Control.Buttons.Start == ButtonState.Pressed && !Start_Pressed)
            {
                Pause = true;
                MySoundBank.PlayCue("click");
                Start_Pressed = true;
            }

            // Angle gains up to 5 degrees per frame from the stick. Normally it is clamped to ±80
            // and Final_Angle truncates toward zero in 20-degree steps, so 57 gives (int)2.85 = 2,
            // which is 40, and -57 gives -40. During the special mode the range widens to ±100
            // with no snapping.
            Cannon.Angle += Control.ThumbSticks.Left.X * 5.0f;
            if (Cannon.Hell_Counter == 0)
            {
                Cannon.Angle = MathHelper.Clamp(Cannon.Angle, -80, 80);
                Cannon.Final_Angle = ((int)(Cannon.Angle / 20) * 20);
            }
            else
            {
                Cannon.Angle = MathHelper.Clamp(Cannon.Angle, -100, 100);
                Cannon.Final_Angle = Cannon.Angle;
            }

            if (Cannon.Cool_Down > 0) Cannon.Cool_Down--;
            // Either trigger fires once the cooldown is 0. The bullet starts one turret height
            // along the aim vector from the pivot at (640,610). The cooldown is 8 frames normally
            // and 4 in the special mode.
            if ((Control.Triggers.Left > 0 || Control.Triggers.Right > 0) && Cannon.Cool_Down == 0)
            {
                Bullet_Create(new Vector2(640, 610) + MyMath.GetVector(MathHelper.ToRadians(Cannon.Final_Angle)) * image_cannon_turret.Height, MyMath.GetVector(MathHelper.ToRadians(Cannon.Final_Angle)));
                if (Cannon.Hell_Counter == 0) Cannon.Cool_Down = 8;
                else Cannon.Cool_Down = 4;
                MySoundBank.PlayCue("gun");
            }

            // A consumes Hell_Ready and starts a 600-frame special period; no latch is needed
            // because Hell_Ready is cleared.
            if (Control.Buttons.A == ButtonState.Pressed && Cannon.Hell_Ready)
            {
                Cannon.Hell_Ready = false;
                Cannon.Hell_Counter = 600;
            }

            Pulse++;
            if (Pulse >= 360) Pulse -= 360;

            // Decremented after aiming and firing, so the final special frame still uses the wider
            // range and shorter cooldown.
            if (Cannon.Hell_Counter > 0) Cannon.Hell_Counter--;
        }
        

        /// <summary>
        /// Back returns to the title. There is no latch check here because the fade it starts stops
        /// Help from being called again.
        /// </summary>
        void Help()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);

            if (Control.Buttons.Back == ButtonState.Pressed)
            {
                FadeTo(state.Title);
                MySoundBank.PlayCue("click");
                Back_Pressed = true;
            }
        }


        /// <summary>
        /// Runs every frame after game over. It first waits for A on any pad, then checks whether
        /// the score beats the last table entry. If it does, it collects a name through the Guide
        /// keyboard, inserts and re-sorts the entry, requests a save and fades to the highscores.
        /// Otherwise it fades straight to the title.
        /// </summary>
        void End_Game()
        {
            if (!Game_Over_Confirmed)
            {
                // Any of the four pads can confirm the game over screen.
                for (int i = 0; i < 4; i++)
                {
                    Control = GamePad.GetState((PlayerIndex)i);
                    if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
                    if (Control.Buttons.A == ButtonState.Pressed && !A_Pressed)
                    {
                        Game_Over_Confirmed = true;
                        MySoundBank.PlayCue("click");
                        A_Pressed = true;
                    }
                }
            }
            else
            {
                // New_Highscore is recomputed only while no keyboard entry is open.
                // Highscore_Entered stops the same finished game from qualifying a second time.
                if (Keyboard_Result == null)
                {
                    New_Highscore = false;
                    // Beating the last entry is enough because Score is kept sorted in descending
                    // order; a tie does not qualify.
                    if (!Highscore_Entered && Cannon.Score > Score[Score.Length - 1].Score)
                    {
                        Highscore_Entered = true;
                        New_Highscore = true;
                    }
                }

                // Reached on the frame after the name was stored, when New_Highscore has just been
                // recomputed false while Highscore_Entered is still set. The flag is cleared and
                // the 120-frame save countdown begins.
                if (!New_Highscore && Highscore_Entered)
                {
                    Highscore_Entered = false;
                    SaveGameRequested = 120;
                }

                if (New_Highscore)
                {
                    if (Keyboard_Result == null)
                    {
                        try
                        {
                            // The keyboard defaults to the pad's gamertag, or Player N if the pad
                            // has no profile. If the Guide cannot open, Highscore_Entered is
                            // cleared so a later frame can qualify and try again.
                            if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] == null) Keyboard_Result = Guide.BeginShowKeyboardInput((PlayerIndex)Primary_Pad, "NEW HIGHSCORE!", "Enter Name", "Player " + (Primary_Pad + 1).ToString(), null, null);
                            else Keyboard_Result = Guide.BeginShowKeyboardInput((PlayerIndex)Primary_Pad, "NEW HIGHSCORE!", "Enter Name", Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag, null, null);
                        }
                        catch
                        {
                            Highscore_Entered = false;
                        }
                    }
                    else
                    {
                        if (Keyboard_Result.IsCompleted)
                        {
                            string temp_string = Guide.EndShowKeyboardInput(Keyboard_Result);
                            // A cancelled entry returns null and falls back to the same default
                            // name.
                            if (temp_string == null)
                            {
                                if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] == null) temp_string = "Player " + (Primary_Pad + 1).ToString();
                                else temp_string = Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag;
                            }
                            // Names are cut to 15 characters, the length at which Highscores_Init
                            // reaches its largest name scale: 0.5 + 15/15 × 0.25 = 0.75.
                            if (temp_string.Length > 15) temp_string = temp_string.Remove(15, temp_string.Length - 15);

                            // The new result overwrites the lowest slot. A copy of the array is
                            // then sorted by descending Score and written back, so for example a
                            // 450 among scores 900 down to 100 moves into rank and the old tenth
                            // entry is gone.
                            Score[Score.Length - 1].Name = temp_string;
                            Score[Score.Length - 1].Score = Cannon.Score;
                            Score[Score.Length - 1].Stars = Star_Colours.Count;
                            List<score> temp_score = new List<score>();
                            for (int i = 0; i < Score.Length; i++) temp_score.Add(Score[i]);
                            temp_score.Sort((s1, s2) => s2.Score.CompareTo(s1.Score));
                            for (int i = 0; i < Score.Length; i++) Score[i] = temp_score[i];

                            Keyboard_Result = null;
                        }
                    }
                }

                // Leaves when there is no highscore to enter, or on the frame the save was just
                // requested. While the keyboard is open, neither condition holds.
                if (!New_Highscore || SaveGameRequested == 120)
                {
                    if (SaveGameRequested == 120) FadeTo(state.Highscores);
                    else
                    {
                        FadeTo(state.Title);
                        MySoundBank.PlayCue("click");
                    }
                }
            }

            // Drives the 120-frame fade-in of the game over overlay in Draw.
            if (Game_Over_Counter < 120) Game_Over_Counter++;
        }


        /// <summary>
        /// Start clears Pause using the same latch that set it, so the press that paused must be
        /// released before it can unpause.
        /// </summary>
        void UnPause()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);
            if (Control.Buttons.Start == ButtonState.Released) Start_Pressed = false;
            if (Control.Buttons.Start == ButtonState.Pressed && !Start_Pressed)
            {
                Pause = false;
                MySoundBank.PlayCue("click");
                Start_Pressed = true;
            }
        }


        /// <summary>
        /// Spawns one helicopter when the counter reaches the current maximum. It then picks the
        /// next gap at random between half of Level_Stats.Dispatch_Time and all of it, for example
        /// 150 to 300 frames when Dispatch_Time is 300.
        /// </summary>
        void Dispatch()
        {
            Dispatch_Timer++;

            if (Dispatch_Timer == Dispatch_Timer_Max)
            {
                Dispatch_Timer = 0;
                Dispatch_Timer_Max = MyMath.GetRandomInteger(Level_Stats.Dispatch_Time / 2, Level_Stats.Dispatch_Time);
                Helicopter_Create();
            }
        }


        /// <summary>
        /// Appends a bullet. Bullet_Move scales its direction by 8 each frame, so its speed depends
        /// on that vector's length.
        /// </summary>
        void Bullet_Create(Vector2 position, Vector2 direction)
        {
            Bullet.Add(new bullet());
            Bullet[Bullet.Count - 1].Position = position;
            Bullet[Bullet.Count - 1].Direction = direction;
            Bullet[Bullet.Count - 1].Hit_Target = false;
        }


        /// <summary>
        /// Moves each bullet, resolves its hits, and removes it when it leaves the left, right or
        /// top edge or has hit something. i is decremented after RemoveAt so the element shifted
        /// into that index is not skipped.
        /// </summary>
        void Bullet_Move()
        {
            for (int i = 0; i < Bullet.Count; i++)
            {
                Bullet[i].Position += Bullet[i].Direction * 8;
                Bullet_Collide(i);

                if ((Bullet[i].Position.X < 0 || Bullet[i].Position.X > 1280 || Bullet[i].Position.Y < 0) || Bullet[i].Hit_Target)
                {
                    Bullet.RemoveAt(i);
                    i--;
                }
            }
        }


        /// <summary>
        /// Tests bullet b against men first and then helicopters. A shot through a parachute, aimed
        /// 30 pixels above the man, cuts it without stopping the bullet. A body hit kills the man
        /// and stops the bullet, and a helicopter hit costs it one life. Each loop breaks after its
        /// first stopping hit.
        /// </summary>
        void Bullet_Collide(int b)
        {
            for (int j = 0; j < Man.Count; j++)
            {
                // The canopy hit radius is half the bullet width plus 22. The man keeps falling
                // without a chute, and Man_Move then accelerates him.
                if (Man[j].Has_Parachute && Vector2.Distance(Bullet[b].Position, new Vector2(Man[j].Position.X, Man[j].Position.Y - 30)) < (image_bullet.Width / 2) + 22)
                {
                    for (int i = 0; i < image_man_p.Length; i++) Shrapnel_Create(Man[j].Position, Bullet[b].Direction, image_man_p[i], Man[j].Colour, 1, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                    Man[j].Has_Parachute = false;
                    MySoundBank.PlayCue("scream");
                }
                else if ((!Man[j].Has_Landed || Cannon.Hell_Counter > 0) && Vector2.Distance(Bullet[b].Position, new Vector2(Man[j].Position.X, Man[j].Position.Y)) < (image_bullet.Width / 2) + 17)
                {
                    // Landed men can only be shot during the special mode. The body hit radius is
                    // half the bullet width plus 17.
                    Bullet[b].Hit_Target = true;
                    for (int i = 0; i < image_man_p.Length; i++) Shrapnel_Create(Man[j].Position, Bullet[b].Direction, image_man_p[i], Color.Black, 1, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                    for (int i = 0; i < image_man_p.Length; i++) Shrapnel_Create(Man[j].Position, Bullet[b].Direction, image_man_p[i], Color.Crimson, 0.5f, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);

                    // A man shot under his canopy releases a floating parachute and scores 10; one
                    // already in free fall scores 25.
                    if (Man[j].Has_Parachute) Parachute_Create(new Vector2(Man[j].Position.X, Man[j].Position.Y - image_parachute.Height / 2), Man[j].Colour);
                    if (Man[j].Has_Parachute) Score_Update_Display(10);
                    else Score_Update_Display(25);

                    Man.RemoveAt(j);
                    MySoundBank.PlayCue("thud");
                    break;
                }
            }

            for (int j = 0; j < Helicopter.Count; j++)
            {
                // Axis-aligned box test against the helicopter sprite, centred on its position.
                if (Bullet[b].Position.X > Helicopter[j].Position.X - image_helicopter.Width / 2 && Bullet[b].Position.X < Helicopter[j].Position.X + image_helicopter.Width / 2 &&
                    Bullet[b].Position.Y > Helicopter[j].Position.Y - image_helicopter.Height / 2 && Bullet[b].Position.Y < Helicopter[j].Position.Y + image_helicopter.Height / 2)
                {
                    Helicopter[j].Life--;
                    // Hit_Counter drives the red flash lerp in Helicopter_Draw.
                    Helicopter[j].Hit_Counter = Helicopter[j].Hit_Counter_Max;
                    Bullet[b].Hit_Target = true;
                    MySoundBank.PlayCue("metal");

                    Shrapnel_Create(Bullet[b].Position, Bullet[b].Direction, image_man_p[MyMath.GetRandomInteger(0, image_man_p.Length - 1)], new Color(73, 73, 73), 1, Bullet[b].Direction.Length() * (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, true);

                    if (Helicopter[j].Life == 0)
                    {
                        Smoke_Create(Helicopter[j].Position, image_explosion);

                        // The hull becomes shrapnel moving along the helicopter's flight direction
                        // at its speed, flipped to match its facing. The rotor flies off along the
                        // bullet's direction at twice that speed, starting from the same hub
                        // offset of ±55, −5 that Helicopter_Draw uses.
                        if (Helicopter[j].Direction == new Vector2(1, 0))
                        {
                            Shrapnel_Create(Helicopter[j].Position, Helicopter[j].Direction, image_helicopter, Color.White, 1, Helicopter[j].Speed, SpriteEffects.FlipHorizontally, true);
                            Shrapnel_Create(new Vector2(Helicopter[j].Position.X - 55, Helicopter[j].Position.Y - 5), Bullet[b].Direction, image_rotor, Color.White, 1, Helicopter[j].Speed * 2, SpriteEffects.None, true);
                        }
                        else
                        {
                            Shrapnel_Create(Helicopter[j].Position, Helicopter[j].Direction, image_helicopter, Color.White, 1, Helicopter[j].Speed, SpriteEffects.None, true);
                            Shrapnel_Create(new Vector2(Helicopter[j].Position.X + 55, Helicopter[j].Position.Y - 5), Bullet[b].Direction, image_rotor, Color.White, 1, Helicopter[j].Speed * 2, SpriteEffects.None, true);
                        }

                        // Twenty debris pieces fly in random directions at speeds of 5 to 15. They
                        // carry the deadly flag, but Shrapnel_Collide only reacts to the hull and
                        // rotor images.
                        for (int i = 0; i < 20; i++) Shrapnel_Create(Bullet[b].Position, MyMath.GetVector(MathHelper.ToRadians(MyMath.GetRandomInteger(0, 359))), image_man_p[MyMath.GetRandomInteger(0, image_man_p.Length - 1)], new Color(73, 73, 73), 1, MyMath.GetRandomInteger(5, 15), SpriteEffects.None, true);
                        
                        Score_Update_Display(100);

                        // Removal comes after every effect has read Helicopter[j]. The break that
                        // follows keeps the loop from indexing past the removed element.
                        Helicopter.RemoveAt(j);
                        MySoundBank.PlayCue("firetrail");
                    }
                        
                    break;
                }
            }
        }


        void Bullet_Draw()
        {
            for (int i = 0; i < Bullet.Count; i++)
            {
                spriteBatch.Draw(image_bullet, Bullet[i].Position, null, Color.Black, 0, new Vector2(image_bullet.Width / 2, image_bullet.Height / 2), 1, SpriteEffects.None, 0);
            }
        }


        /// <summary>
        /// Spawns with equal chance one width off the left edge heading right or off the right edge
        /// heading left. The height is random between 72 plus half the sprite height and 200, life
        /// is 10 and speed is 1 to Helicopter_Speed.
        /// </summary>
        void Helicopter_Create()
        {
            Helicopter.Add(new helicopter());
            if (MyMath.GetRandomInteger(0, 1) == 0)
            {
                Helicopter[Helicopter.Count - 1].Direction = new Vector2(1, 0);
                Helicopter[Helicopter.Count - 1].Position = new Vector2(0 - image_helicopter.Width, MyMath.GetRandomInteger(72 + image_helicopter.Height / 2, 200));
            }
            else
            {
                Helicopter[Helicopter.Count - 1].Direction = new Vector2(-1, 0);
                Helicopter[Helicopter.Count - 1].Position = new Vector2(1280 + image_helicopter.Width, MyMath.GetRandomInteger(72 + image_helicopter.Height / 2, 200));
            }
            Helicopter[Helicopter.Count - 1].Speed = MyMath.GetRandomInteger(1, (int)Level_Stats.Helicopter_Speed);
            Helicopter[Helicopter.Count - 1].Life = 10;
            Helicopter[Helicopter.Count - 1].Blade_Count = 0;
        }


        /// <summary>
        /// Each frame it flips the blade flag every second frame, moves the helicopter, decays the
        /// hit flash, turns the rotor, may drop a man, and removes the helicopter once it is past
        /// the far edge.
        /// </summary>
        void Helicopter_Move()
        {
            for (int i = 0; i < Helicopter.Count; i++)
            {
                Helicopter[i].Blade_Count--;
                if (Helicopter[i].Blade_Count <= 0)
                {
                    Helicopter[i].Blade_Count = 2;
                    if (Helicopter[i].Blade_Left) Helicopter[i].Blade_Left = false;
                    else Helicopter[i].Blade_Left = true;
                }

                Helicopter[i].Position += (Helicopter[i].Direction * Helicopter[i].Speed);
                if (Helicopter[i].Hit_Counter > 0) Helicopter[i].Hit_Counter--;


                // The rotor angle changes by 40 degrees a frame, decreasing when heading right and
                // increasing when heading left.
                if (Helicopter[i].Direction == new Vector2(1, 0))
                {
                    Helicopter[i].Rotation -= 40;
                    if (Helicopter[i].Rotation < 360) Helicopter[i].Rotation += 360;
                }
                else
                {
                    Helicopter[i].Rotation += 40;
                    if (Helicopter[i].Rotation >= 360) Helicopter[i].Rotation -= 360;
                }

                // Men drop only while the helicopter is inside the band from 128 to 1152, inset by
                // half its width. On each frame there, a GetRandomInteger(0, Drop_Frequency)
                // result of 0 drops one, so a larger Drop_Frequency means fewer drops.
                if (Helicopter[i].Position.X > 128 + image_helicopter.Width / 2 && Helicopter[i].Position.X < 1152 - image_helicopter.Width / 2 && MyMath.GetRandomInteger(0, Level_Stats.Drop_Frequency) == 0) Man_Create(Helicopter[i].Position);
                // Each helicopter starts one width beyond its entry edge. Removal depends on
                // direction, so it is removed only after passing one width beyond its exit edge.
                if ((Helicopter[i].Direction == new Vector2(1, 0) && Helicopter[i].Position.X > 1280 + image_helicopter.Width) || (Helicopter[i].Direction == new Vector2(-1, 0) && Helicopter[i].Position.X < 0 - image_helicopter.Width))
                {
                    Helicopter.RemoveAt(i);
                    i--;
                }
            }
        }


        /// <summary>
        /// The sprite is flipped when heading right. The rotor hub and the 50x4 black blade bar
        /// move to the matching side, and Blade_Left chooses which side of the hub the bar is drawn
        /// on.
        /// </summary>
        void Helicopter_Draw()
        {
            for (int i = 0; i < Helicopter.Count; i++)
            {
                if (Helicopter[i].Direction == new Vector2(1, 0))
                {
                    spriteBatch.Draw(image_helicopter, Helicopter[i].Position, null, Color.Lerp(Color.White, Color.Red, Helicopter[i].Hit_Counter / Helicopter[i].Hit_Counter_Max), 0, new Vector2(image_helicopter.Width / 2, image_helicopter.Height / 2), 1, SpriteEffects.FlipHorizontally, 0);
                    spriteBatch.Draw(image_rotor, new Vector2(Helicopter[i].Position.X - 55, Helicopter[i].Position.Y - 5), null, Color.White, MathHelper.ToRadians(Helicopter[i].Rotation), new Vector2(image_rotor.Width / 2, image_rotor.Height / 2), 1, SpriteEffects.None, 0);

                    if (Helicopter[i].Blade_Left) spriteBatch.Draw(image_box, new Rectangle((int)Helicopter[i].Position.X - 50 + 17, (int)Helicopter[i].Position.Y - 20, 50, 4), Color.Black);
                    else spriteBatch.Draw(image_box, new Rectangle((int)Helicopter[i].Position.X + 17, (int)Helicopter[i].Position.Y - 20, 50, 4), Color.Black);
                }
                else
                {
                    spriteBatch.Draw(image_helicopter, Helicopter[i].Position, null, Color.Lerp(Color.White, Color.Red, Helicopter[i].Hit_Counter / Helicopter[i].Hit_Counter_Max), 0, new Vector2(image_helicopter.Width / 2, image_helicopter.Height / 2), 1, SpriteEffects.None, 0);
                    spriteBatch.Draw(image_rotor, new Vector2(Helicopter[i].Position.X + 55, Helicopter[i].Position.Y - 5), null, Color.White, MathHelper.ToRadians(Helicopter[i].Rotation), new Vector2(image_rotor.Width / 2, image_rotor.Height / 2), 1, SpriteEffects.None, 0);

                    if (Helicopter[i].Blade_Left) spriteBatch.Draw(image_box, new Rectangle((int)Helicopter[i].Position.X - 50 - 17, (int)Helicopter[i].Position.Y - 20, 50, 4), Color.Black);
                    else spriteBatch.Draw(image_box, new Rectangle((int)Helicopter[i].Position.X - 17, (int)Helicopter[i].Position.Y - 20, 50, 4), Color.Black);
                }
                
            }
        }


        /// <summary>
        /// Drop_Counter is the number of free-fall frames before the chute opens, taken from
        /// Level_Stats.Drop_Distance. The colour comes from a Random seeded with Level_Stats.Color,
        /// so every man in a level shares the colour of the star that level later awards.
        /// </summary>
        void Man_Create(Vector2 position)
        {
            Man.Add(new man());
            Man[Man.Count - 1].Drop_Counter = Level_Stats.Drop_Distance;
            Man[Man.Count - 1].Position = position;
            Man[Man.Count - 1].Speed = 1;
            Man[Man.Count - 1].Has_Parachute = true;
            Man[Man.Count - 1].Rot_Speed = (float)MyMath.GetRandomDouble() * 10;
            Man[Man.Count - 1].Is_Escaping = false;
            Man[Man.Count - 1].Has_Landed = false;
            Random r = new Random(Level_Stats.Color);
            Man[Man.Count - 1].Colour = new Color((byte)r.Next(0, 255), (byte)r.Next(0, 255), (byte)r.Next(0, 255));
            Man[Man.Count - 1].Open_Chute = 0;

            // Chance_Drift is a percentage: a roll from 1 to 100 at or below it makes the man sway
            // sideways, with a per-frame step of up to 3 pixels.
            if (MyMath.GetRandomInteger(1, 100) <= Level_Stats.Chance_Drift)
            {
                Man[Man.Count - 1].Drift = true;
                Man[Man.Count - 1].Drift_Size = (float)MyMath.GetRandomDouble() * 3;
            }
            else Man[Man.Count - 1].Drift = false;
        }


        void Man_Move()
        {
            for (int i = 0; i < Man.Count; i++)
            {
                if (!Man[i].Has_Landed)
                {
                    if (Man[i].Drop_Counter > 0)
                    {
                        Man[i].Drop_Counter--;
                        if (Man[i].Drop_Counter == 0)
                        {
                            MySoundBank.PlayCue("parachute");
                        }
                    }

                    // Once the counter is within Open_Chute_Max frames of zero, Open_Chute grows,
                    // giving the unfolding scale that Man_Draw applies.
                    if (Man[i].Drop_Counter <= Man[i].Open_Chute_Max && Man[i].Open_Chute < Man[i].Open_Chute_Max) Man[i].Open_Chute++;
                    // Speed grows by 0.25 per frame in free fall, so starting from 1 it reaches
                    // the lethal landing speed of 5 after 16 frames.
                    if (Man[i].Drop_Counter > 0 || !Man[i].Has_Parachute) Man[i].Speed += 0.25f;
                    else Man[i].Speed = 1;
                    Man[i].Position.Y += Man[i].Speed;

                    // Sway happens only under an open chute. X follows sin(Y/50) and is clamped so
                    // the canopy stays between 64 and 1216.
                    if (Man[i].Drift && Man[i].Has_Parachute && Man[i].Drop_Counter == 0)
                    {
                        Man[i].Position.X += (float)Math.Sin(Man[i].Position.Y / 50) * Man[i].Drift_Size;
                        Man[i].Position.X = MathHelper.Clamp(Man[i].Position.X, 64 + image_parachute.Width / 2, 1216 - image_parachute.Width / 2);
                    }

                    if (!Man[i].Has_Parachute)
                    {
                        // The spin direction depends on which half of the screen the man is in.
                        if (Man[i].Position.X <= 640)
                        {
                            Man[i].Rotation -= Man[i].Rot_Speed;
                            if (Man[i].Rotation < 360) Man[i].Rotation += 360;
                        }
                        else
                        {
                            Man[i].Rotation += Man[i].Rot_Speed;
                            if (Man[i].Rotation >= 360) Man[i].Rotation -= 360;
                        }
                        
                        Man_Collide_Man(i);
                    }

                    // Landing snaps the man to the ground line. A man still holding a chute
                    // releases it as a floating parachute.
                    if (Man[i].Position.Y > 634 - image_man.Height / 2)
                    {
                        Man[i].Has_Landed = true;
                        Man[i].Drop_Counter = 0;
                        Man[i].Position.Y = 634 - image_man.Height / 2;
                        Man[i].Rotation = 0;

                        if (Man[i].Has_Parachute)
                        {
                            Parachute_Create(new Vector2(Man[i].Position.X, Man[i].Position.Y - image_parachute.Height / 2), Man[i].Colour);
                            Man[i].Has_Parachute = false;
                        }

                        // Any landing at speed 5 or more splatters the man for 15 points, whether
                        // his chute was cut or never opened. Under an open chute his speed is 1,
                        // so he survives and starts walking.
                        if (Man[i].Speed >= 5)
                        {
                            for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(new Vector2(Man[i].Position.X, Man[i].Position.Y + image_man.Height / 2), new Vector2(0, -1), image_man_p[j], Color.Black, 1, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                            for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(new Vector2(Man[i].Position.X, Man[i].Position.Y + image_man.Height / 2), new Vector2(0, -1), image_man_p[j], Color.Crimson, 0.5f, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                            Score_Update_Display(15);

                            Man.RemoveAt(i);
                            // i steps back so Man_Move revisits the element shifted into this
                            // index.
                            i--;
                            MySoundBank.PlayCue("squash");
                        }
                    }
                }
                else Man_Attack(ref i);
            }
        }


        /// <summary>
        /// A chuteless man m falling within 39 pixels of another man's canopy point, 30 pixels
        /// above him, cuts that chute for 5 points. The victim then falls free and can cut further
        /// chutes himself.
        /// </summary>
        void Man_Collide_Man(int m)
        {
            for (int i = 0; i < Man.Count; i++)
            {
                if (m != i && !Man[m].Has_Parachute && Man[i].Has_Parachute && Vector2.Distance(Man[m].Position, new Vector2(Man[i].Position.X, Man[i].Position.Y - 30)) < 39)
                {
                    for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(Man[i].Position, new Vector2(0,1), image_man_p[j], Man[i].Colour, 1, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                    Man[i].Has_Parachute = false;
                    Score_Update_Display(5);
                    MySoundBank.PlayCue("scream");
                }
            }
        }


        /// <summary>
        /// Landed men walk 1 pixel a frame toward x=640. When they touch the cannon base they plant
        /// dynamite on their side, then walk outward until one sprite width past the screen edge,
        /// where they are removed. m is passed by ref so Man_Move's index stays valid after
        /// removal.
        /// </summary>
        void Man_Attack(ref int m)
        {
            if (!Man[m].Is_Escaping)
            {
                if (Man[m].Position.X < 640) Man[m].Position.X += 1;
                else Man[m].Position.X -= 1;

                // Contact means the centres are closer than half the base width plus half the man
                // width.
                if (Math.Abs(Man[m].Position.X - 640) < image_cannon_base.Width / 2 + image_man.Width / 2)
                {
                    if (Man[m].Position.X < 640) Dynamite_Create(0);
                    else Dynamite_Create(1);
                    Man[m].Is_Escaping = true;
                }
            }
            else
            {
                if (Man[m].Position.X < 640) Man[m].Position.X -= 1;
                else Man[m].Position.X += 1;

                if (Man[m].Position.X < 0 - image_man.Width || Man[m].Position.X > 1280 + image_man.Width)
                {
                    Man.RemoveAt(m);
                    m--;
                }
            }
        }


        /// <summary>
        /// An open chute scales from 0 to 1 with Open_Chute/Open_Chute_Max and hangs with its
        /// bottom centre on the man. Landed men wobble by ±10 degrees following sin(X/2) as they
        /// walk.
        /// </summary>
        void Man_Draw()
        {
            for (int i = 0; i < Man.Count; i++)
            {
                if (Man[i].Drop_Counter == 0 && Man[i].Has_Parachute) spriteBatch.Draw(image_parachute, Man[i].Position, null, Man[i].Colour, 0, new Vector2(image_parachute.Width / 2, image_parachute.Height), MathHelper.Lerp(0, 1, Man[i].Open_Chute / Man[i].Open_Chute_Max), SpriteEffects.None, 0);
                if (Man[i].Has_Parachute) spriteBatch.Draw(image_man, Man[i].Position, null, Color.White, 0, new Vector2(image_man.Width / 2, image_man.Height / 2), 1, SpriteEffects.None, 0);
                else
                {
                    if (!Man[i].Has_Landed) spriteBatch.Draw(image_man, Man[i].Position, null, Color.White, MathHelper.ToRadians(Man[i].Rotation), new Vector2(image_man.Width / 2, image_man.Height / 2), 1, SpriteEffects.None, 0);
                    else spriteBatch.Draw(image_man, Man[i].Position, null, Color.White, MathHelper.ToRadians((float)Math.Sin(Man[i].Position.X / 2) * 10), new Vector2(image_man.Width / 2, image_man.Height / 2), 1, SpriteEffects.None, 0);
                }
            }
        }


        /// <summary>
        /// Adds a flying piece. The helicopter hull keeps the given direction exactly, while other
        /// images get a direction randomised within ±45 degrees of it and a random start rotation.
        /// Speed scales the vector and sets the spin to twice itself, except for rotors, which
        /// always spin at 25.
        /// </summary>
        void Shrapnel_Create(Vector2 position, Vector2 direction, Texture2D image, Color colour, float Scale, float speed, SpriteEffects flip, bool deadly)
        {
            Shrapnel.Add(new shrapnel());

            Shrapnel[Shrapnel.Count - 1].Position = position;
            Shrapnel[Shrapnel.Count - 1].Image = image;
            Shrapnel[Shrapnel.Count - 1].Colour = colour;
            Shrapnel[Shrapnel.Count - 1].Scale = Scale;
            Shrapnel[Shrapnel.Count - 1].Flip = flip;
            Shrapnel[Shrapnel.Count - 1].Deadly = deadly;

            float angle = MathHelper.ToDegrees(MyMath.GetAngle(direction));
            if (image == image_helicopter)
            {
                Shrapnel[Shrapnel.Count - 1].Direction = direction * speed;
                Shrapnel[Shrapnel.Count - 1].Rotation = 0;
                Shrapnel[Shrapnel.Count - 1].Rot_Speed = speed * 2;
            }
            else
            {
                Shrapnel[Shrapnel.Count - 1].Direction = MyMath.GetVector(MathHelper.ToRadians(MyMath.GetRandomInteger((int)angle - 45, (int)angle + 45))) * speed;
                Shrapnel[Shrapnel.Count - 1].Rotation = MyMath.GetRandomInteger(0, 359);
                Shrapnel[Shrapnel.Count - 1].Rot_Speed = speed * 2;
            }

            if (image == image_rotor) Shrapnel[Shrapnel.Count - 1].Rot_Speed = 25;
        }


        /// <summary>
        /// Each frame it adds 0.25 downward to the velocity, spins the piece according to its
        /// horizontal direction, runs collisions for deadly pieces, and removes any piece below y
        /// 720.
        /// </summary>
        void Shrapnel_Move()
        {
            for (int i = 0; i < Shrapnel.Count; i++)
            {
                Shrapnel[i].Position += Shrapnel[i].Direction;
                Shrapnel[i].Direction += new Vector2(0, 0.25f);

                if (Shrapnel[i].Direction.X < 0)
                {
                    Shrapnel[i].Rotation -= Shrapnel[i].Rot_Speed;
                    if (Shrapnel[i].Rotation < 360) Shrapnel[i].Rotation += 360;
                }
                else
                {
                    Shrapnel[i].Rotation += Shrapnel[i].Rot_Speed;
                    if (Shrapnel[i].Rotation >= 360) Shrapnel[i].Rotation -= 360;
                }

                if (Shrapnel[i].Deadly)
                {
                    Shrapnel_Collide(i);
                    // Only the falling hull leaves smoke, scattered up to 10 pixels around it.
                    if (Shrapnel[i].Image == image_helicopter) Smoke_Create(Shrapnel[i].Position + MyMath.GetVector(MathHelper.ToRadians(MyMath.GetRandomInteger(0, 359))) * (float)MyMath.GetRandomDouble() * 10, image_smoke);
                }

                // Pieces that leave by the sides or top are kept until gravity brings them below
                // 720.
                if (Shrapnel[i].Position.Y > 720)
                {
                    Shrapnel.RemoveAt(i);
                    i--;
                }
            }
        }


        /// <summary>
        /// Only hull and rotor pieces act. The hull cuts chutes within 72 of the canopy point and
        /// kills within 67 of the body; the rotor uses half its width plus 22 or plus 17. A kill
        /// scores 75 for a rotor and 50 for a hull, landed victims splatter upward, and the first
        /// kill ends the check.
        /// </summary>
        void Shrapnel_Collide(int s)
        {
            for (int i = 0; i < Man.Count; i++)
            {
                if (Man[i].Has_Parachute && ((Shrapnel[s].Image == image_helicopter && Vector2.Distance(Shrapnel[s].Position, new Vector2(Man[i].Position.X, Man[i].Position.Y - 30)) < 72) ||
                    (Shrapnel[s].Image == image_rotor && Vector2.Distance(Shrapnel[s].Position, new Vector2(Man[i].Position.X, Man[i].Position.Y - 30)) < image_rotor.Width / 2 + 22)))
                {
                    for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(Man[i].Position, Shrapnel[s].Direction, image_man_p[j], Man[i].Colour, 1, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                    Man[i].Has_Parachute = false;
                    MySoundBank.PlayCue("scream");
                }
                else if (Shrapnel[s].Image == image_helicopter && Vector2.Distance(Shrapnel[s].Position, new Vector2(Man[i].Position.X, Man[i].Position.Y)) < 67 ||
                        (Shrapnel[s].Image == image_rotor && Vector2.Distance(Shrapnel[s].Position, new Vector2(Man[i].Position.X, Man[i].Position.Y)) < image_rotor.Width / 2 + 17))
                {
                    if (Man[i].Has_Landed)
                    {
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(Man[i].Position, new Vector2(0, -1), image_man_p[j], Color.Black, 1, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(Man[i].Position, new Vector2(0, -1), image_man_p[j], Color.Crimson, 0.5f, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                    }
                    else
                    {
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(Man[i].Position, Shrapnel[s].Direction, image_man_p[j], Color.Black, 1, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(Man[i].Position, Shrapnel[s].Direction, image_man_p[j], Color.Crimson, 0.5f, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                    }

                    if (Man[i].Has_Parachute) Parachute_Create(new Vector2(Man[i].Position.X, Man[i].Position.Y - image_parachute.Height / 2), Man[i].Colour);
                    if (Shrapnel[s].Image == image_rotor) Score_Update_Display(75);
                    else Score_Update_Display(50);

                    Man.RemoveAt(i);
                    MySoundBank.PlayCue("thud");
                    break;
                }
            }
        }


        void Shrapnel_Draw()
        {
            for (int i = 0; i < Shrapnel.Count; i++)
            {
                spriteBatch.Draw(Shrapnel[i].Image, Shrapnel[i].Position, null, Shrapnel[i].Colour, MathHelper.ToRadians(Shrapnel[i].Rotation), new Vector2(Shrapnel[i].Image.Width / 2, Shrapnel[i].Image.Height / 2), Shrapnel[i].Scale, Shrapnel[i].Flip, 0);
            }
        }


        /// <summary>
        /// Adds a released canopy, which Parachute_Move lifts and expires.
        /// </summary>
        void Parachute_Create(Vector2 position, Color colour)
        {
            Parachute.Add(new parachute());
            Parachute[Parachute.Count - 1].Position = position;
            Parachute[Parachute.Count - 1].Counter = 0;
            Parachute[Parachute.Count - 1].Colour = colour;
        }


        /// <summary>
        /// Rises 1 pixel a frame and is removed when Counter equals Counter_Max.
        /// </summary>
        void Parachute_Move()
        {
            for (int i = 0; i < Parachute.Count; i++)
            {
                Parachute[i].Position.Y--;

                Parachute[i].Counter++;
                if (Parachute[i].Counter == Parachute[i].Counter_Max)
                {
                    Parachute.RemoveAt(i);
                    i--;
                }
            }
        }


        /// <summary>
        /// Fades from the man's colour to transparent and grows from scale 1 to 1.5 as Counter
        /// approaches Counter_Max.
        /// </summary>
        void Parachute_Draw()
        {
            for (int i = 0; i < Parachute.Count; i++)
            {
                spriteBatch.Draw(image_parachute, Parachute[i].Position, null, Color.Lerp(Parachute[i].Colour, new Color(Parachute[i].Colour.R, Parachute[i].Colour.G, Parachute[i].Colour.B, (byte)0), Parachute[i].Counter / Parachute[i].Counter_Max), 0, new Vector2(image_parachute.Width / 2, image_parachute.Height / 2), MathHelper.Lerp(1, 1.5f, Parachute[i].Counter / Parachute[i].Counter_Max), SpriteEffects.None, 0);
            }
        }


        /// <summary>
        /// The smoke image lives 120 frames and any other image, such as the explosion, lives 15.
        /// The rotation starts random, and its spin direction depends on which screen half the
        /// effect is in.
        /// </summary>
        void Smoke_Create(Vector2 position, Texture2D image)
        {
            Smoke.Add(new smoke());
            Smoke[Smoke.Count - 1].Position = position;
            Smoke[Smoke.Count - 1].Counter = 0;
            if (image == image_smoke) Smoke[Smoke.Count - 1].Counter_Max = 120;
            else Smoke[Smoke.Count - 1].Counter_Max = 15;
            Smoke[Smoke.Count - 1].Rotation = MyMath.GetRandomInteger(0, 359);

            if (position.X <= 640) Smoke[Smoke.Count - 1].Rot_Direction = 0;
            else Smoke[Smoke.Count - 1].Rot_Direction = 1;

            Smoke[Smoke.Count - 1].Image = image;
        }


        /// <summary>
        /// Smoke rises 1 pixel a frame. Spin slows from 20 degrees a frame toward 0 over the
        /// lifetime, and the entry is removed when Counter reaches Counter_Max.
        /// </summary>
        void Smoke_Move()
        {
            for (int i = 0; i < Smoke.Count; i++)
            {
                Smoke[i].Counter++;
                if (Smoke[i].Image == image_smoke) Smoke[i].Position.Y -= 1;

                if (Smoke[i].Rot_Direction == 0) Smoke[i].Rotation -= MathHelper.Lerp(20, 0, Smoke[i].Counter / Smoke[i].Counter_Max);
                else Smoke[i].Rotation += MathHelper.Lerp(20, 0, Smoke[i].Counter / Smoke[i].Counter_Max);
                if (Smoke[i].Counter == Smoke[i].Counter_Max)
                {
                    Smoke.RemoveAt(i);
                    i--;
                }
            }
        }


        /// <summary>
        /// Smoke fades from black to transparent white while growing to 6 times its size.
        /// Explosions go from yellow to transparent red, growing to 3 times, with a fresh random
        /// rotation every draw.
        /// </summary>
        void Smoke_Draw()
        {
            for (int i = 0; i < Smoke.Count; i++)
            {
                if (Smoke[i].Image == image_smoke) spriteBatch.Draw(Smoke[i].Image, Smoke[i].Position, null, Color.Lerp(Color.Black, new Color(255, 255, 255, 0), Smoke[i].Counter / Smoke[i].Counter_Max), MathHelper.ToRadians(Smoke[i].Rotation), new Vector2(Smoke[i].Image.Width / 2, Smoke[i].Image.Height / 2), MathHelper.Lerp(1, 6, Smoke[i].Counter / Smoke[i].Counter_Max), SpriteEffects.None, 0);
                else spriteBatch.Draw(Smoke[i].Image, Smoke[i].Position, null, Color.Lerp(Color.Yellow, new Color(255, 0, 0, 0), Smoke[i].Counter / Smoke[i].Counter_Max), MathHelper.ToRadians(MyMath.GetRandomInteger(0, 359)), new Vector2(Smoke[i].Image.Width / 2, Smoke[i].Image.Height / 2), MathHelper.Lerp(1, 3, Smoke[i].Counter / Smoke[i].Counter_Max), SpriteEffects.None, 0);
            }
        }


        /// <summary>
        /// Side 0 places the stick just inside the left edge of the cannon base and side 1 just
        /// inside its right edge.
        /// </summary>
        void Dynamite_Create(int side)
        {
            Dynamite.Add(new dynamite());

            if (side == 0) Dynamite[Dynamite.Count - 1].X = 640 - (image_cannon_base.Width / 2) + (image_dynamite.Width / 2);
            else Dynamite[Dynamite.Count - 1].X = 640 + (image_cannon_base.Width / 2) - (image_dynamite.Width / 2);

            Dynamite[Dynamite.Count - 1].Timer = 0;
        }


        /// <summary>
        /// Each stick explodes when its Timer reaches Timer_Max, costing the cannon one life. When
        /// Life reaches 0 the cannon bursts apart and Game_Over is set.
        /// </summary>
        void Dynamite_Move()
        {
            for (int i = 0; i < Dynamite.Count; i++)
            {
                Dynamite[i].Timer++;

                if (Dynamite[i].Timer == Dynamite[i].Timer_Max)
                {
                    Smoke_Create(new Vector2(Dynamite[i].X, 634 - image_dynamite.Height / 2), image_explosion);
                    Cannon.Life--;
                    if (Cannon.Life == 0)
                    {
                        // Seven rounds of one piece per man image, 70 pieces in all, in greys and
                        // white at speeds up to 20, 15 or 10, spread across the base rectangle.
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(new Vector2(640 + MyMath.GetRandomInteger(-image_cannon_base.Width / 2, image_cannon_base.Width / 2), 634 - image_cannon_base.Height / 2 + MyMath.GetRandomInteger(-image_cannon_base.Height / 2, image_cannon_base.Height / 2)), new Vector2(0, -1), image_man_p[j], Color.Gray, 1, (float)MyMath.GetRandomDouble() * 20, SpriteEffects.None, false);
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(new Vector2(640 + MyMath.GetRandomInteger(-image_cannon_base.Width / 2, image_cannon_base.Width / 2), 634 - image_cannon_base.Height / 2 + MyMath.GetRandomInteger(-image_cannon_base.Height / 2, image_cannon_base.Height / 2)), new Vector2(0, -1), image_man_p[j], Color.Gray, 1, (float)MyMath.GetRandomDouble() * 15, SpriteEffects.None, false);
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(new Vector2(640 + MyMath.GetRandomInteger(-image_cannon_base.Width / 2, image_cannon_base.Width / 2), 634 - image_cannon_base.Height / 2 + MyMath.GetRandomInteger(-image_cannon_base.Height / 2, image_cannon_base.Height / 2)), new Vector2(0, -1), image_man_p[j], Color.Gray, 1, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(new Vector2(640 + MyMath.GetRandomInteger(-image_cannon_base.Width / 2, image_cannon_base.Width / 2), 634 - image_cannon_base.Height / 2 + MyMath.GetRandomInteger(-image_cannon_base.Height / 2, image_cannon_base.Height / 2)), new Vector2(0, -1), image_man_p[j], Color.LightGray, 1, (float)MyMath.GetRandomDouble() * 20, SpriteEffects.None, false);
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(new Vector2(640 + MyMath.GetRandomInteger(-image_cannon_base.Width / 2, image_cannon_base.Width / 2), 634 - image_cannon_base.Height / 2 + MyMath.GetRandomInteger(-image_cannon_base.Height / 2, image_cannon_base.Height / 2)), new Vector2(0, -1), image_man_p[j], Color.LightGray, 1, (float)MyMath.GetRandomDouble() * 15, SpriteEffects.None, false);
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(new Vector2(640 + MyMath.GetRandomInteger(-image_cannon_base.Width / 2, image_cannon_base.Width / 2), 634 - image_cannon_base.Height / 2 + MyMath.GetRandomInteger(-image_cannon_base.Height / 2, image_cannon_base.Height / 2)), new Vector2(0, -1), image_man_p[j], Color.LightGray, 1, (float)MyMath.GetRandomDouble() * 10, SpriteEffects.None, false);
                        for (int j = 0; j < image_man_p.Length; j++) Shrapnel_Create(new Vector2(640 + MyMath.GetRandomInteger(-image_cannon_base.Width / 2, image_cannon_base.Width / 2), 634 - image_cannon_base.Height / 2 + MyMath.GetRandomInteger(-image_cannon_base.Height / 2, image_cannon_base.Height / 2)), new Vector2(0, -1), image_man_p[j], Color.White, 1, (float)MyMath.GetRandomDouble() * 15, SpriteEffects.None, false);
                        Game_Over = true;
                        MySoundBank.PlayCue("boom");
                    }
                    Dynamite.RemoveAt(i);
                    i--;
                    MySoundBank.PlayCue("dynamite");
                }
            }
        }


        void Dynamite_Draw()
        {
            if (!Game_Over)
            {
                for (int i = 0; i < Dynamite.Count; i++)
                {
                    spriteBatch.Draw(image_dynamite, new Vector2(Dynamite[i].X, 634 - image_dynamite.Height / 2), null, Color.OrangeRed, 0, new Vector2(image_dynamite.Width / 2, image_dynamite.Height / 2), 1, SpriteEffects.None, 0);
                    if (MyMath.GetRandomInteger(0, 1) == 0) spriteBatch.Draw(image_spark, new Vector2(Dynamite[i].X, 634 - image_dynamite.Height), null, Color.Yellow, MathHelper.ToRadians(MyMath.GetRandomInteger(0, 359)), new Vector2(image_spark.Width / 2, image_spark.Height / 2), 1, SpriteEffects.None, 0);
                }
            }
        }


        /// <summary>
        /// Builds 50 clouds at random positions. Faster clouds are larger, with scale going from
        /// 0.25 to 1 as speed goes from 0 to 5. Sorting by speed makes Cloud_Draw paint the slow,
        /// small clouds first, so larger ones overlap them.
        /// </summary>
        void Create_Clouds()
        {
            Cloud = new List<cloud>();

            for (int i = 0; i < 50; i++)
            {
                Cloud.Add(new cloud());
                Cloud[Cloud.Count - 1].Position = new Vector2(MyMath.GetRandomInteger(0, 1280), MyMath.GetRandomInteger(0, 720));
                Cloud[Cloud.Count - 1].Speed = (float)MyMath.GetRandomDouble() * 5;
                Cloud[Cloud.Count - 1].Scale = MathHelper.Lerp(0.25f, 1, Cloud[Cloud.Count - 1].Speed / 5);
            }

            Cloud.Sort((c1, c2) => c1.Speed.CompareTo(c2.Speed));
        }


        /// <summary>
        /// Clouds rise by their speed. Once fully above the top they wrap to just below the bottom
        /// at a new random X.
        /// </summary>
        void Cloud_Move()
        {
            for (int i = 0; i < Cloud.Count; i++)
            {
                Cloud[i].Position.Y -= Cloud[i].Speed;
                if (Cloud[i].Position.Y < 0 - image_cloud.Height / 2 * Cloud[i].Scale)
                {
                    Cloud[i].Position.Y = 720 + image_cloud.Height / 2 * Cloud[i].Scale;
                    Cloud[i].Position.X = MyMath.GetRandomInteger(0, 1280);
                }
            }
        }


        /// <summary>
        /// Smaller clouds are tinted greyer, using the scale as the lerp weight from grey to white.
        /// </summary>
        void Cloud_Draw()
        {
            for (int i = 0; i < Cloud.Count; i++)
            {
                spriteBatch.Draw(image_cloud, Cloud[i].Position, null, Color.Lerp(Color.Gray, Color.White, Cloud[i].Scale), 0, new Vector2(image_cloud.Width / 2, image_cloud.Height / 2), Cloud[i].Scale, SpriteEffects.None, 0);
            }
        }


        /// <summary>
        /// Lists the options 40 pixels apart from y 375, with button icons at x 390 and labels 30
        /// pixels to their right. The Unlock row is added only in trial mode and pushes the Music
        /// row down one slot.
        /// </summary>
        void Draw_Main_Menu()
        {
            int x = 640 - 250;
            int ox = x + 30;
            int spacer = 40;
            int oy = 375;
            spriteBatch.Draw(image_control_a, new Vector2(x, oy), null, Color.White, 0, new Vector2(image_control_a.Width / 2, image_control_a.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "Play", new Vector2(ox, oy), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(image_control_x, new Vector2(x, oy + spacer), null, Color.White, 0, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "How To Play", new Vector2(ox, oy + spacer), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(image_control_y, new Vector2(x, oy + spacer * 2), null, Color.White, 0, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "Highscores", new Vector2(ox, oy + spacer * 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);

            if (Guide.IsTrialMode)
            {
                spriteBatch.Draw(image_control_b, new Vector2(x, oy + spacer * 3), null, Color.White, 0, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "Unlock Full Game", new Vector2(ox, oy + spacer * 3), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
                spriteBatch.Draw(image_control_ls, new Vector2(x, oy + spacer * 4), null, Color.White, 0, new Vector2(image_control_ls.Width / 2, image_control_ls.Height / 2), 1, SpriteEffects.None, 0);
                if (Music_Is_On) spriteBatch.DrawString(Font, "Music (on)", new Vector2(ox, oy + spacer * 4), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
                else spriteBatch.DrawString(Font, "Music (off)", new Vector2(ox, oy + spacer * 4), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(image_control_ls, new Vector2(x, oy + spacer * 3), null, Color.White, 0, new Vector2(image_control_ls.Width / 2, image_control_ls.Height / 2), 1, SpriteEffects.None, 0);
                if (Music_Is_On) spriteBatch.DrawString(Font, "Music (on)", new Vector2(ox, oy + spacer * 3), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
                else spriteBatch.DrawString(Font, "Music (off)", new Vector2(ox, oy + spacer * 3), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            }
                    
        }


        /// <summary>
        /// Only records the target and starts the fade-out; State changes later in FadeScreen.
        /// </summary>
        void FadeTo(state next_state)
        {
            TargetState = next_state;
            FadeTarget = 255;
        }


        /// <summary>
        /// Fade rises 25 a frame toward 255. The step that would pass it clamps, switches State,
        /// runs that state's init method and sets FadeTarget to 0. Fade then falls 25 a frame to 0.
        /// For example it goes 25 … 250, then 275 clamps to 255 and the same call drops it to 230,
        /// then on down to 5 and finally 0.
        /// </summary>
        void FadeScreen()
        {
            if (Fade < FadeTarget)
            {
                Fade += 25;
                if (Fade > FadeTarget)
                {
                    Fade = FadeTarget;

                    State = TargetState;
                    if (State == state.Title) Init_Title();
                    if (State == state.Highscores) Highscores_Init();
                    if (State == state.Playing) Init_Level();

                    FadeTarget = 0;
                }
            }

            if (Fade > FadeTarget)
            {
                Fade -= 25;
                if (Fade <= FadeTarget)
                {
                    Fade = FadeTarget;
                }
            }
        }


        /// <summary>
        /// Shuffles Tracks into Playlist by repeatedly taking a random remaining entry, so each
        /// track appears exactly once, then restarts at the first track.
        /// </summary>
        void Create_Playlist()
        {
            List<string> temp_list = new List<string>();
            for (int i = 0; i < Tracks.Length; i++) temp_list.Add(Tracks[i]);

            Playlist = new List<string>();
            for (int i = 0; i < Tracks.Length; i++)
            {
                int r = MyMath.GetRandomInteger(0, temp_list.Count - 1);
                Playlist.Add(temp_list[r]);
                temp_list.RemoveAt(r);
            }

            Track = 0;
        }


        /// <summary>
        /// When the current cue is not playing and music is on, fetches and plays the next playlist
        /// cue and advances Track, wrapping after the last of the six.
        /// </summary>
        void Play_Music()
        {
            if (!Music.IsPlaying && Music_Is_On)
            {
                Music = MySoundBank.GetCue(Playlist[Track]);
                Music.Play();
                Track++;
                if (Track > Playlist.Count - 1) Track = 0;
            }
        }


        /// <summary>
        /// Every Level_Timer_Max frames it awards a star coloured by a Random seeded with the
        /// current Level_Stats.Color. It then advances the seed and the level, capped at Level_Max,
        /// and recomputes the difficulty values.
        /// </summary>
        void Timer_Update()
        {
            Level_Timer++;
            if (Level_Timer == Level_Timer_Max)
            {
                Random r = new Random(Level_Stats.Color);
                Star_Colours.Add(new Color((byte)r.Next(0, 255), (byte)r.Next(0, 255), (byte)r.Next(0, 255)));
                Level_Stats.Color += 1;
                if (Level_Stats.Level < Level_Stats.Level_Max) Level_Stats.Level++;
                Timer_Update_Stats();

                Level_Timer = 0;
            }
        }


        /// <summary>
        /// Interpolates difficulty from Level/Level_Max, with each result truncated to int. The
        /// dispatch gap goes from 300 down to 60 frames, drop frequency from 120 down to 60, drift
        /// chance from 1 to 100 percent, and free-fall distance from 20 to 40 frames.
        /// </summary>
        void Timer_Update_Stats()
        {
            Level_Stats.Dispatch_Time = (int)MathHelper.Lerp(300, 60, Level_Stats.Level / Level_Stats.Level_Max);
            Level_Stats.Drop_Frequency = (int)MathHelper.Lerp(120, 60, Level_Stats.Level / Level_Stats.Level_Max);
            Level_Stats.Chance_Drift = (int)MathHelper.Lerp(1, 100, Level_Stats.Level / Level_Stats.Level_Max);
            Level_Stats.Drop_Distance = (int)MathHelper.Lerp(20, 40, Level_Stats.Level / Level_Stats.Level_Max);
        }


        /// <summary>
        /// Adds value to the score. While the special mode is neither ready nor running it also
        /// adds to the charge, and reaching 1000 sets Hell_Ready and restarts the charge at 0.
        /// Score_Display left-pads the score with zeros to five digits, so 345 becomes 00345, while
        /// 123456 is shown in full.
        /// </summary>
        void Score_Update_Display(int value)
        {
            if (!Cannon.Hell_Ready && Cannon.Hell_Counter == 0)
            {
                Cannon.Hell_Score += value;
                if (Cannon.Hell_Score >= 1000)
                {
                    Cannon.Hell_Score = 0;
                    Cannon.Hell_Ready = true;
                }
            }

            Cannon.Score += value;
            string temp_string = Cannon.Score.ToString();
            int r = Math.Min(temp_string.Length, 5);
            Cannon.Score_Display = "00000";
            Cannon.Score_Display = Cannon.Score_Display.Remove(Cannon.Score_Display.Length - r, r);
            Cannon.Score_Display += temp_string;
        }


        /// <summary>
        /// Every Max_Time frames the colour blend restarts from the previous target toward a new
        /// random one. Sway advances the spotlight swing phase.
        /// </summary>
        void Backdrop_Move()
        {
            Backdrop.Time++;
            if (Backdrop.Time == Backdrop.Max_Time)
            {
                Backdrop.Time = 0;
                Backdrop.Color1 = Backdrop.Color2;
                Backdrop.Color2 = new Color((byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255), (byte)MyMath.GetRandomInteger(128, 255));
            }

            Backdrop.Sway += 0.01f;
            if (Backdrop.Sway >= 360) Backdrop.Sway -= 360;
        }


        /// <summary>
        /// Tints the backdrop between Color1 and Color2. It draws two spotlights from the cannon,
        /// mirrored at ±sin(Sway)×100 degrees, at scale 2 and pivoting at their bottom centre.
        /// </summary>
        void Backdrop_Draw()
        {
            spriteBatch.Draw(image_backdrop[0], Vector2.Zero, Color.Lerp(Backdrop.Color1, Backdrop.Color2, Backdrop.Time / Backdrop.Max_Time));
            spriteBatch.Draw(image_spotlight, new Vector2(640, 593), null, Color.Lerp(Backdrop.Spot1, Backdrop.Spot2, Backdrop.Time / Backdrop.Max_Time), MathHelper.ToRadians((float)Math.Sin(Backdrop.Sway) * 100), new Vector2(image_spotlight.Width / 2, image_spotlight.Height), 2, SpriteEffects.None, 0);
            spriteBatch.Draw(image_spotlight, new Vector2(640, 593), null, Color.Lerp(Backdrop.Spot1, Backdrop.Spot2, Backdrop.Time / Backdrop.Max_Time), -MathHelper.ToRadians((float)Math.Sin(Backdrop.Sway) * 100), new Vector2(image_spotlight.Width / 2, image_spotlight.Height), 2, SpriteEffects.None, 0);
        }


        /// <summary>
        /// Only queues the message; Error_Show opens it on a later Update, and game logic stays
        /// suspended while Show is true.
        /// </summary>
        void Error_Call(int player, string title, string text, List<string> buttons, MessageBoxIcon alert)
        {
            Error.Player = (PlayerIndex)player;
            Error.Show = true;
            Error.Requested = true;
            Error.Title = title;
            Error.Text = text;
            Error.Buttons = buttons;
            Error.Alert = alert;
        }


        /// <summary>
        /// Opens the Guide message box once the Guide is free and polls until the player closes it.
        /// If the Guide refuses to open, the request is dropped so the game does not stay blocked.
        /// </summary>
        void Error_Show()
        {
            if (Error.Show)
            {
                if (!Guide.IsVisible && Error.Requested)
                {
                    try
                    {
                        Error.Result = Guide.BeginShowMessageBox(Error.Player, Error.Title, Error.Text, Error.Buttons, 0, MessageBoxIcon.Alert, null, null);
                        Error.Requested = false;
                    }
                    catch
                    {
                        Error.Show = false;
                    }
                }

                // Requested is cleared only after a successful Begin call, so Result is always set
                // whenever this test passes.
                if (!Error.Requested && Error.Result.IsCompleted)
                {
                    Guide.EndShowMessageBox(Error.Result);
                    Error.Show = false;
                }
            }
        }


        /// <summary>
        /// Back is ignored while a save countdown runs, so the table cannot be left mid-save.
        /// </summary>
        void Highscores_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);
            if (Control.Buttons.Back == ButtonState.Pressed && SaveGameRequested == 0)
            {
                FadeTo(state.Title);
                MySoundBank.PlayCue("click");
                Back_Pressed = true;
            }
        }


        /// <summary>
        /// Draws three columns: names right-aligned at x 540, the display string centred at 640,
        /// and stars left-aligned at 740. Rows are 46 pixels apart from y 220, and each name uses
        /// its Highscores_Scale.
        /// </summary>
        void Highscores_Draw()
        {
            spriteBatch.Draw(image_backdrop[0], Vector2.Zero, Color.SkyBlue);
            spriteBatch.Draw(image_highscores, new Vector2(640 - (image_highscores.Width / 2), 72), Color.White);
            spriteBatch.DrawString(Font_Large, "NAME", new Vector2(540, 160), Color.White, 0, new Vector2(Font_Large.MeasureString("NAME").X, 0), 0.5f, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font_Large, "SCORE", new Vector2(640, 160), Color.White, 0, new Vector2(Font_Large.MeasureString("SCORE").X / 2, 0), 0.5f, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font_Large, "STARS", new Vector2(740, 160), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            for (int i = 0; i < Score.Length; i++)
            {
                spriteBatch.DrawString(Font_Large, Score[i].Name, new Vector2(540, i * 46 + 220), Color.Black, 0, new Vector2(Font_Large.MeasureString(Score[i].Name).X, Font_Large.MeasureString("0").Y / 2), Highscores_Scale[i], SpriteEffects.None, 0);
                spriteBatch.DrawString(Font_Large, Highscores_Display[i], new Vector2(640, i * 46 + 220), Color.Black, 0, new Vector2(Font_Large.MeasureString(Highscores_Display[i]).X / 2, Font_Large.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font_Large, Score[i].Stars.ToString(), new Vector2(740, i * 46 + 220), Color.Black, 0, new Vector2(0, Font_Large.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
            }

            if (SaveGameRequested == 0)
            {
                spriteBatch.Draw(image_control_back, new Vector2(1152 - image_control_back.Width, 648 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "BACK", new Vector2(1152 - image_control_back.Width - 5 - Font.MeasureString("BACK").X * 0.75f, 648 - image_control_back.Height / 2 + 2), Color.Black, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 0.75f, SpriteEffects.None, 0);
            }
        }


        /// <summary>
        /// Polled each frame by Check_Profile until DataLoaded is set. It first opens the storage
        /// selector, and when that completes it opens the container. It then either creates a new
        /// file with blank scores and requests a save, or deserializes the existing file into
        /// savegamedata and copies it into Score.
        /// </summary>
        void LoadData(SaveGameData data)
        {
            if (!Guide.IsVisible)
            {
                if (!StorageDeviceSelected)
                {
                    try
                    {
                        // If the selector cannot be shown, the player goes back to Press Start
                        // with every handshake flag cleared.
                        iasyncresult = Guide.BeginShowStorageDeviceSelector((PlayerIndex)Primary_Pad, null, null);
                        StorageDeviceSelected = true;
                    }
                    catch
                    {
                        Signed_In = false;
                        DataLoaded = false;
                        StorageDeviceSelected = false;
                        Press_Start = true;
                    }
                }
                if (StorageDeviceSelected)
                {
                    if (iasyncresult.IsCompleted)
                    {
                        storagedevice = Guide.EndShowStorageDeviceSelector(iasyncresult);

                        // A cancelled selector yields null. StorageDeviceSelected stays true, so
                        // DataLoaded is still set below, and Check_Profile later sees the null
                        // device, clears both flags and reopens the selector.
                        if (storagedevice != null)
                        {
                            if (storagedevice.IsConnected)
                            {
                                try
                                {
                                    container = storagedevice.OpenContainer(File_Name);
                                }
                                catch
                                {
                                    // If the container cannot open, clearing this flag skips the
                                    // file work and leaves DataLoaded false, so the selector is
                                    // shown again on the next frame.
                                    StorageDeviceSelected = false;
                                }

                                if (StorageDeviceSelected)
                                {
                                    string filePath = Path.Combine(container.Path, File_Name + ".sav");

                                    if (!File.Exists(filePath))
                                    {
                                        // The new file starts empty. CreateData blanks Score, and
                                        // the 120-frame countdown then has SaveData write it.
                                        filestream = File.Open(filePath, FileMode.CreateNew);
                                        CreateData();
                                        SaveGameRequested = 120;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            filestream = File.Open(filePath, FileMode.Open);
                                            XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                                            savegamedata = (SaveGameData)serializer.Deserialize(filestream);
                                            Load_Set();
                                        }
                                        catch
                                        {
                                            // A file that fails to deserialize blanks the scores,
                                            // sends the player back to Press Start and asks them
                                            // to delete the file.
                                            CreateData();
                                            Signed_In = false;
                                            DataLoaded = false;
                                            StorageDeviceSelected = false;
                                            Press_Start = true;
                                            Error_Call(Primary_Pad, "FILE CORRUPT", "The SAVE file has become corrupted.  Please use the Dashboard to remove the file named '" + File_Name + "' from the Storage Device.", new List<string>() { "Ok" }, MessageBoxIcon.Alert);
                                        }
                                    }
                                    // The stream and container are released on both the new-file
                                    // and existing-file paths before any later SaveData opens its
                                    // own.
                                    filestream.Close();
                                    container.Dispose();
                                }
                            }
                        }

                        // Reached whether or not a device was chosen; the null-device case is
                        // handled in Check_Profile.
                        if (StorageDeviceSelected) DataLoaded = true;
                    }
                }
            }
        }


        /// <summary>
        /// Called when the save countdown reaches 1. It writes Score to the device chosen in
        /// LoadData, but only if the primary pad is signed in and the device is connected.
        /// FileMode.Create replaces any old content, and any exception queues a SAVE FAILED
        /// message.
        /// </summary>
        void SaveData()
        {
            if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null)
            {
                if (iasyncresult.IsCompleted)
                {
                    if (storagedevice != null)
                    {
                        if (storagedevice.IsConnected)
                        {
                            try
                            {
                                StorageContainer new_container = storagedevice.OpenContainer(File_Name);
                                string filePath = Path.Combine(new_container.Path, File_Name + ".sav");
                                filestream = File.Open(filePath, FileMode.Create);
                                XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                                // Copies Score into savegamedata just before serializing.
                                Save_Set();
                                serializer.Serialize(filestream, savegamedata);
                                filestream.Close();
                                new_container.Dispose();
                            }
                            catch
                            {
                                Error_Call(Primary_Pad, "SAVE FAILED", "The SAVE file could not be written to the Storage Device.  Your highscores have not been saved.", new List<string>() { "Ok" }, MessageBoxIcon.Alert);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Resets every entry to the eight-dot placeholder name with zero score and stars;
        /// Highscores_Init treats that name as an empty row.
        /// </summary>
        void CreateData()
        {
            for (int i = 0; i < Score.Length; i++)
            {
                Score[i].Name = "........";
                Score[i].Score = 0;
                Score[i].Stars = 0;
            }
        }


        /// <summary>
        /// Copies each loaded entry field by field into the Score objects created by Init_Game,
        /// then rebuilds the display strings.
        /// </summary>
        void Load_Set()
        {
            for (int i = 0; i < Score.Length; i++)
            {
                Score[i].Name = savegamedata.Score[i].Name;
                Score[i].Score = savegamedata.Score[i].Score;
                Score[i].Stars = savegamedata.Score[i].Stars;
            }

            Highscores_Init();
        }


        /// <summary>
        /// The same field-by-field copy in the other direction, into the entry objects held by
        /// savegamedata.
        /// </summary>
        void Save_Set()
        {
            for (int i = 0; i < Score.Length; i++)
            {
                savegamedata.Score[i].Name = Score[i].Name;
                savegamedata.Score[i].Score = Score[i].Score;
                savegamedata.Score[i].Stars = Score[i].Stars;
            }
        }


        /// <summary>
        /// Runs each active frame once Start has chosen a primary pad. If that pad has no profile,
        /// or its gamertag has changed, it cancels any pending save, resets storage state and shows
        /// sign-in. Otherwise it records the gamertag on first sign-in, drives LoadData until data
        /// is loaded, and forces a reload when the device is missing or disconnected.
        /// </summary>
        void Check_Profile()
        {
            if (Uses_Data && !Press_Start && State != state.Load)
            {
                // && binds tighter than ||, so the gamertag comparison applies only once Signed_In
                // is set.
                if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] == null || Signed_In && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag != Primary_Player_Name)
                {
                    SaveGameRequested = 0;
                    DataLoaded = false;
                    StorageDeviceSelected = false;
                    // Requests a single sign-in pane without restricting it to online profiles.
                    Guide.ShowSignIn(1, false);
                }
                else
                {
                    if (!Signed_In)
                    {
                        Signed_In = true;
                        Primary_Player_Name = Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Gamertag;
                    }
                    if (!DataLoaded) LoadData(savegamedata);
                    else
                    {
                        if (storagedevice == null)
                        {
                            DataLoaded = false;
                            StorageDeviceSelected = false;
                        }
                    }
                }

                if (storagedevice != null && !storagedevice.IsConnected && DataLoaded)
                {
                    DataLoaded = false;
                    StorageDeviceSelected = false;
                }
            }
        }
    }
}
