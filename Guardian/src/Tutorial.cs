/*
 * Runs the scripted tutorial as a state machine over TutorialGameState values. SetTutorialState
 * enters a step: it rebuilds the scene, shows a message, and usually calls ScheduleTutorialState.
 * That call records the next step in Globals.TutorialState.TargetTutorialState and asks
 * Globals.Game to switch to a TutorialWait or TutorialTransition game state after a delay.
 * SetTutorialState clears that pending target, so a target other than None means a transition is
 * already queued. Steps that wait on the player schedule nothing; Update runs each frame, steers
 * the cursor in scripted steps, counts what is left alive, and schedules or sets the next step
 * once the goal is met.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Guardian
{
	/// <summary>
	/// Holds only two fields of its own; all other state lives in Globals, chiefly
	/// Globals.TutorialState, so the methods here share data through those objects rather than
	/// through return values.
	/// </summary>
	public class Tutorial
	{
		#region Declarations
		/// <summary>
		/// The steps that start a practice switch it to the begin-practice text, and the matching
		/// Done step switches it back to the continue text.
		/// </summary>
		public string WaitMessage = "Press A to Continue";			// the message displayed when waiting for the player to press continue
		/// <summary>
		/// Steps set it to -1 before a practice, so the first count in Update can never equal it
		/// and the count message appears at once.
		/// </summary>
		public int lastValue;										// state value used by tutorial messages to chose the appropriate next state
		#endregion

		#region Reset
		/// <summary>
		/// Resets the game and then adjusts the game state for tutorial play.
		/// </summary>
		public void Reset()
		{
			// ResetGame runs first so that the tutorial values assigned below are the ones left in
			// place afterwards.
			Globals.Game.ResetGame();

			// Fixed speed kept until SpawnRandomMovingAsteroidsAt sets
			// Constants.InitialAsteroidSpeed for the final test.
			Globals.State.AsteroidSpeed = 125f;
			// Shields start with no recharge, no maximum and no charge; the Shields and
			// BaseSecondary steps later give them a full charge of 1.0.
			Globals.State.ShieldChargeRate = 0;
			Globals.State.ShieldChargeMax = 0;
			Globals.State.ShieldCharge = 0;
			// -1 is also what Base2 restores for the shield level and Final3 restores for the base
			// level when those are turned back off.
			Globals.Planet.ShieldPowerupLevel = -1;
			Globals.Planet.BasePowerupLevel = -1;
			// Every Draw and Allow flag starts false; each is switched on only by the step that
			// introduces its feature.
			Globals.TutorialState.Waiting = false;
			Globals.TutorialState.DrawSatellite = false;
			Globals.TutorialState.DrawTarget = false;
			Globals.TutorialState.DrawHud = false;
			Globals.TutorialState.AllowTargetMove = false;
			Globals.TutorialState.AllowPrimaryFire = false;
			Globals.TutorialState.AllowSecondaryFire = false;
			Globals.TutorialState.AllowTractorBeam = false;
			Globals.TutorialState.AllowInventory = false;
			Globals.TutorialState.AllowPrimarySelect = false;
			Globals.TutorialState.AllowSecondarySelect = false;
		}
		#endregion

		#region Tutorial Utilities
		/// <summary>
		/// Schedules a transition to the specified state after the specified delay
		/// </summary>
		/// <param name="state">the state to transition to</param>
		/// <param name="delay">the time to wait until transitioning to the state</param>
		/// <param name="noWait">true if other than delay time, any other start mechanism should be ignored</param>
		public void ScheduleTutorialState(TutorialGameState state, float delay, bool noWait)
		{
			// Clearing Waiting first means the two-argument overload always leaves it false; only
			// the noWait branch sets it true.
			Globals.TutorialState.Waiting = false;
			// Update reads this to tell that a transition is pending; SetTutorialState puts it
			// back to None when the step is entered.
			Globals.TutorialState.TargetTutorialState = state;

			if (noWait)
			{
				// With noWait the TutorialTransition game state is scheduled and Waiting is
				// raised; what happens when the delay ends is handled by Globals.Game.
				Globals.Game.ScheduleGameState(GameState.TutorialTransition, delay);
				Globals.TutorialState.Waiting = true;
			}
			else
			{
				// Without noWait the TutorialWait game state is scheduled instead, with Waiting
				// left false.
				Globals.Game.ScheduleGameState(GameState.TutorialWait, delay);
			}
		}

		/// <summary>
		/// Schedules a transition to the specified state after the specified delay
		/// </summary>
		/// <param name="state">the state to transition to</param>
		/// <param name="delay">the time to wait until transitioning to the state</param>
		public void ScheduleTutorialState(TutorialGameState state, float delay)
		{
			// Passes noWait as false, so the step is queued through the TutorialWait path.
			ScheduleTutorialState(state, delay, false);
		}

		/// <summary>
		/// Displays a tutorial message. Makes the message pseudo-modal since the user can't proceed
		/// without reading it.
		/// </summary>
		/// <param name="message"></param>
		public void ShowTutorialMessage(string message)
		{
			// Forwards with replace set to false; the practice-start steps and WeaponSelect1 use
			// the other overload with true.
			Globals.UserInterfaceManager.ShowTutorialMessage(message, false);
		}

		/// <summary>
		/// Displays a tutorial message. Makes the message pseudo-modal since the user can't proceed
		/// without reading it.
		/// </summary>
		/// <param name="message"></param>
		public void ShowTutorialMessage(string message, bool replace)
		{
			// Forwards both arguments unchanged to
			// Globals.UserInterfaceManager.ShowTutorialMessage.
			Globals.UserInterfaceManager.ShowTutorialMessage(message, replace);
		}

		/// <summary>
		/// Spawns a region of asteroids centered at the specified position and mostly contained within
		/// the specified area, given by a radius in either direction from the center
		/// </summary>
		/// <param name="area"></param>
		/// <param name="count"></param>
		private void SpawnRandomAsteroidsAt(Vector2 position, int area, int count)
		{
			System.Random r = new System.Random();
			for (int i = 0; i < count; ++i)
			{
				Vector2 offset;
				// For an area above 200 the loop redraws until the offset is more than 250 px from
				// position, giving a ring with an empty middle; for 200 or less the first draw is
				// always kept.
				do
				{
					// Random.Next excludes its upper bound, so each coordinate lies in [-area,
					// area - 1]; with area 60 the cluster fills a box about 120 px wide around
					// position.
					offset = new Vector2(r.Next(-area, area), r.Next(-area, area));
				} while (area > 200 && !(offset.Length() > 250));

				Sprite a = Globals.AsteroidManager.SpawnAsteroid(position + offset);
				// Zero velocity makes each asteroid hold the place it was spawned at.
				a.Velocity = Vector2.Zero;
			}
		}

		/// <summary>
		/// Spawns the specified number of moving asteroids at random starting positions
		/// </summary>
		/// <param name="position"></param>
		/// <param name="area"></param>
		/// <param name="count"></param>
		private void SpawnRandomMovingAsteroidsAt(Vector2 position, int area, int count)
		{
			System.Random r = new System.Random();

			// Sets the speed from the 125 set by Reset to Constants.InitialAsteroidSpeed before
			// any asteroid is spawned.
			Globals.State.AsteroidSpeed = Constants.InitialAsteroidSpeed;
			for (int i = 0; i < count; ++i)
			{
				Vector2 randomPosition;
				// Each asteroid starts at a position from Tools.GetRandomStartingPosition and,
				// unlike the other spawn helpers here, keeps the velocity it spawns with, so these
				// asteroids move.
				randomPosition = Tools.GetRandomStartingPosition();
				Globals.AsteroidManager.SpawnAsteroid(randomPosition);
			}
		}

		/// <summary>
		/// Spawns a static plasma canon powerup near the right edge of the screen
		/// </summary>
		private void SpawnStaticWeaponPowerup()
		{
			// Placed 50 px inside the right edge of the title safe area and 25 px above screen
			// center.
			PowerupSprite p = Globals.PowerupManager.SpawnPowerup(new Vector2(Globals.TitleSafeArea.Right - 50, Constants.ScreenCenter.Y - 25),
				PowerupClass.Primary, PowerupType.PlasmaCanon);
			// Zero velocity, no gravity and Immortal keep the powerup in place; TractorBeam3 in
			// Update waits for the live powerup count to reach zero.
			p.Velocity = Vector2.Zero;
			p.Gravity = false;
			p.Immortal = true;
		}

		/// <summary>
		/// Spawns sample score values, a normal score in white and a bonus score in green
		/// </summary>
		private void SpawnScoreSprite()
		{
			// Two sample values 50 px apart at fixed screen coordinates, each given a MaxAge of 10
			// so they stay up during the Score3 message.
			ScoreSprite s = Globals.ScoreSpriteManager.SpawnScoreSprite(new Vector2(900, 300), "250", Color.White, 1f);
			s.MaxAge = 10f;
			// new Color(0, 1f, 0, 1) uses the float constructor, giving full green at full alpha.
			s = Globals.ScoreSpriteManager.SpawnScoreSprite(new Vector2(900, 350), "1000", new Color(0, 1f, 0, 1), 1f);
			s.MaxAge = 10f;
		}

		/// <summary>
		/// Spawns the specified number of static asteroids at the current location
		/// </summary>
		/// <param name="count"></param>
		private void SpawnStaticAsteroids(int count)
		{
			// Corners are inset 25 px from the title safe area and filled in the order top-left,
			// top-right, bottom-left, bottom-right; a count of 2 gives the two top corners, any
			// count above 4 still gives 4, and 0 or less gives none.
			int x1 = Globals.TitleSafeArea.Left + 25;
			int y1 = Globals.TitleSafeArea.Top + 25;
			int x2 = Globals.TitleSafeArea.Right - 25;
			int y2 = Globals.TitleSafeArea.Bottom - 25;
			Sprite a;

			if (count >= 1)
			{
				a = Globals.AsteroidManager.SpawnAsteroid(new Vector2(x1, y1));
				// Each asteroid is frozen so the practice targets stay in their corners.
				a.Velocity = Vector2.Zero;
			}
			if (count >= 2)
			{
				a = Globals.AsteroidManager.SpawnAsteroid(new Vector2(x2, y1));
				a.Velocity = Vector2.Zero;
			}
			if (count >= 3)
			{
				a = Globals.AsteroidManager.SpawnAsteroid(new Vector2(x1, y2));
				a.Velocity = Vector2.Zero;
			}
			if (count >= 4)
			{
				a = Globals.AsteroidManager.SpawnAsteroid(new Vector2(x2, y2));
				a.Velocity = Vector2.Zero;
			}
		}

		/// <summary>
		/// Resets the current screen display to allow stepping through states in the tutorial
		/// </summary>
		private void ResetStep()
		{
			// Clears asteroids, projectiles, explosions and both shader effects between steps; the
			// planet, satellite, powerups, score sprites and cursor are left as they are, so steps
			// that need those reset do it themselves.
			Globals.AsteroidManager.Reset();
			Globals.ProjectileManager.Reset();
			Globals.ExplosionManager.Reset();
			Globals.ShockwaveShader.Reset();
			Globals.BigGunShader.Reset();
		}

		/// <summary>
		/// Sets the tutorial state to activate the features appropriate for the specified state
		/// </summary>
		/// <param name="tutorialState"></param>
		public void SetTutorialState(TutorialGameState tutorialState)
		{
			// Entering a step clears the pending target, and that is what lets Update's count
			// checks, which return early while a target is pending, run again in the new step.
			Globals.TutorialState.TutorialState = tutorialState;
			Globals.TutorialState.TargetTutorialState = TutorialGameState.None;
			// Most cases end by scheduling the next step. Cases that schedule nothing are finished
			// by Update (TargetCursorMove, TargetPractice, SecondaryPractice, TractorBeam3,
			// Final2) or, for Menu, hand over to the main menu. A state with no case here, such as
			// TargetTargeted2, only becomes current.
			switch (Globals.TutorialState.TutorialState)
			{
				case TutorialGameState.Welcome:
					{
						WaitMessage = "Press A to Continue";
						ShowTutorialMessage("Welcome to the Guardian Defense Satellite automated training system. This program "
							+ "will walk you through a set of rigorous exercises to prepare you for the task of protecting your home world.");
						// Free is true here and set back to false in the Satellite step just
						// before Launch.
						Globals.Satellite.Free = true;
						ScheduleTutorialState(TutorialGameState.Planet, 0);
						break;
					}
				case TutorialGameState.Planet:
					{
						Globals.Game.CameraFromCenterToPlay();
						ShowTutorialMessage("This is your home world as seen from space. You will operate the Guardian "
							+ "Defense Satellite's weaponry from this viewpoint.");
						ScheduleTutorialState(TutorialGameState.AsteroidDamage, 0);
						break;
					}
				case TutorialGameState.AsteroidDamage:
					{
						ResetStep();
						// Spawned with its default velocity, unlike the frozen practice asteroids;
						// the step moves on after a delay of 7 through the noWait path.
						Globals.AsteroidManager.SpawnAsteroid(new Vector2(1024, 300));
						ShowTutorialMessage("Your planet will be bombarded with asteroids which cause extensive damage. You are tasked with stopping them.");
						ScheduleTutorialState(TutorialGameState.Shields, 7, true);
						break;
					}
				case TutorialGameState.Shields:
					{
						ResetStep();
						// Gives the shield the basic recharge rate and a full charge of 1.0 before
						// the same asteroid as the previous step is spawned, so it is shown
						// against shields.
						Globals.State.ShieldChargeRate = Constants.BasicShieldChargeRate;
						Globals.State.ShieldChargeMax = 1.0f;
						Globals.State.ShieldCharge = Globals.State.ShieldChargeMax;
						Globals.Planet.ShieldsPowerUp();
						Globals.AsteroidManager.SpawnAsteroid(new Vector2(1024, 300));
						ShowTutorialMessage("Passive shields will help for awhile, but these require huge amounts of "
							+ "power and are slow to regenerate. The shield level is indicated by the shield display around your planet. Green is good, red is bad.");
						ScheduleTutorialState(TutorialGameState.Satellite, 7, true);
						break;
					}
				case TutorialGameState.Satellite:
					{
						ResetStep();
						// Free goes back to false before Launch, and DrawSatellite then makes the
						// satellite visible.
						Globals.Satellite.Free = false;
						Globals.Satellite.Launch();
						Globals.TutorialState.DrawSatellite = true;
						ShowTutorialMessage("The Guardian Defense Satellite is your primary line of defense.");
						ScheduleTutorialState(TutorialGameState.SatelliteOrbit, 0);
						break;
					}
				case TutorialGameState.SatelliteOrbit:
					{
						ResetStep();
						Globals.Satellite.LaunchMax();
						ShowTutorialMessage("Guardian maintains an automatic orbit outside of your control. This allows you "
							+ "to concentrate on identifying and eliminating threats.");
						ScheduleTutorialState(TutorialGameState.Targeting, 0);
						break;
					}
				case TutorialGameState.Targeting:
					{
						ResetStep();
						ShowTutorialMessage("You control the Guardian's targeting computer by maneuvering the targeting cursor "
							+ "towards the impending threat.");
						// The cursor starts centered horizontally, 25 px below the top of the
						// title safe area; TargetPosition copies it until TargetMove replaces it
						// with a destination.
						Globals.ControllingPlayer.Target.Position = new Vector2(Constants.ScreenCenter.X, Globals.TitleSafeArea.Top + 25);
						Globals.TutorialState.DrawTarget = true;
						Globals.TutorialState.TargetPosition = Globals.ControllingPlayer.Target.Position;
						// The point at x 900, ScreenCenter.Y - 142 + 10, is reused by TargetOrbit
						// and by the alignment checks in TargetLinedUp and Update; gravity is also
						// switched off so the asteroid stays on that point.
						Sprite a = Globals.AsteroidManager.SpawnAsteroid(new Vector2(900, Constants.ScreenCenter.Y - 142 + 10));
						a.Velocity = Vector2.Zero;
						a.Gravity = false;
						ScheduleTutorialState(TutorialGameState.TargetMove, 0);
						break;
					}
				case TutorialGameState.TargetMove:
					{
						// Sets only the destination, 80 px in from the right edge at the
						// asteroid's height; Update accelerates the cursor toward it during this
						// step, which lasts a delay of 4.
						Globals.TutorialState.TargetPosition = new Vector2(Globals.TitleSafeArea.Right - 80, Constants.ScreenCenter.Y - 142 + 10);
						ScheduleTutorialState(TutorialGameState.TargetMoved, 4, true);
						break;
					}
				case TutorialGameState.TargetMoved:
					{
						// Snaps the cursor onto the destination in case the scripted movement has
						// not reached it.
						Globals.ControllingPlayer.Target.Position = Globals.TutorialState.TargetPosition;
						ShowTutorialMessage("Notice that the targeting cursor doesn't need to be anywhere near the target. "
							+ "You only need to line up the satellite, the target and the targeting cursor.");
						ScheduleTutorialState(TutorialGameState.TargetTargeted, 7, true);
						break;
					}
				case TutorialGameState.TargetTargeted:
					{
						// Queues TargetLinedUp at once, while during this state Update may also
						// stop the satellite and schedule the same step when the satellite,
						// asteroid point and cursor line up.
						ScheduleTutorialState(TutorialGameState.TargetLinedUp, 0, true);
						break;
					}
				case TutorialGameState.TargetLinedUp:
					{
						// Tools.LineCircleIntersect is given a circle of radius 2 at the asteroid
						// point and the line from satellite to cursor; when the test fails the
						// satellite is stopped at angle 270 instead, so either way it is
						// stationary when TargetFire fires.
						if (!Tools.LineCircleIntersect(new Vector2(900, Constants.ScreenCenter.Y - 142 + 10), 2, Globals.Satellite.Position, Globals.ControllingPlayer.Target.Position))
						{
							Globals.Satellite.Stop = true;
							Globals.Satellite.Angle = 270;		// left so that the projectile will be on screen
						}
						ShowTutorialMessage("Once everything is lined up, fire your primary weapon. The weapon fires "
							+ "from the satellite toward the targeting cursor...");
						ScheduleTutorialState(TutorialGameState.TargetFire, 6, true);
						break;
					}
				case TutorialGameState.TargetFire:
					{
						// Fires toward the cursor from wherever the satellite was stopped, then
						// waits a delay of 5 before TargetOrbit.
						Globals.ControllingPlayer.FirePrimaryWeapon(true);
						ShowTutorialMessage("...and destroys the first threat it hits. Some larger asteroids may require "
							+ "multiple hits.");
						ScheduleTutorialState(TutorialGameState.TargetOrbit, 5, true);
						break;
					}
				case TutorialGameState.TargetOrbit:
					{
						ResetStep();
						ShowTutorialMessage("Of course, Guardian will not stop orbiting. You must time your shots as Guardian "
							+ "passes by the proper alignment...");
						// Releases the stop set earlier and respawns the asteroid at the same
						// point with zero velocity; gravity is not turned off this time.
						Globals.Satellite.Stop = false;
						Sprite a = Globals.AsteroidManager.SpawnAsteroid(new Vector2(900, Constants.ScreenCenter.Y - 142 + 10));
						a.Velocity = Vector2.Zero;
						// TargetTargeted2 has no case in this switch; its only code is the
						// alignment check in Update, which schedules TargetLinedUp2 when the
						// orbiting satellite lines up.
						ScheduleTutorialState(TutorialGameState.TargetTargeted2, 6, true);
						break;
					}
				case TutorialGameState.TargetLinedUp2:
					{
						// Fires as soon as the step is entered, with the satellite still orbiting.
						Globals.ControllingPlayer.FirePrimaryWeapon(true);
						ScheduleTutorialState(TutorialGameState.TargetFire2, 4, true);
						break;
					}
				case TutorialGameState.TargetFire2:
					{
						ResetStep();

						ShowTutorialMessage("Now it's your turn to practice. Move the targeting cursor over each asteroid "
							+ "using [target_move].", true);
						WaitMessage = "Press A to Begin Practice";
						// With -1 the first count in Update is shown at once; that first count is
						// 4 and plays no beep.
						lastValue = -1;
						// The asteroids below are spawned immediately; only the switch to
						// TargetCursorMove waits.
						ScheduleTutorialState(TutorialGameState.TargetCursorMove, 0);
						SpawnStaticAsteroids(4);
						break;
					}
				case TutorialGameState.TargetCursorMove:
					{
						// Nothing is scheduled: Update kills each asteroid the cursor comes near
						// and schedules TargetCursorMoveDone when none remain.
						Globals.TutorialState.AllowTargetMove = true;
						break;
					}
				case TutorialGameState.TargetCursorMoveDone:
					{
						Globals.TutorialState.AllowTargetMove = false;
						// Target.Stop is called once movement is turned off, as TargetPracticeDone
						// also does.
						Globals.ControllingPlayer.Target.Stop();
						WaitMessage = "Press A to Continue";
						ShowTutorialMessage("Well done! You've mastered the Guardian targeting system!");
						ScheduleTutorialState(TutorialGameState.TargetPracticeStart, 0);
						break;
					}
				case TutorialGameState.TargetPracticeStart:
					{
						ResetStep();
						WaitMessage = "Press A to Begin Practice";
						ShowTutorialMessage("Now practice firing your primary weapon. Target each asteroid using the techniques "
							+ "you've learned and press [fire_primary] to fire your primary weapon. Make sure your planet isn't in "
							+ "between Guardian and the targeting cursor!", true);
						lastValue = -1;
						// A delay of 1 here, not 0, before TargetPractice turns on movement and
						// primary fire.
						ScheduleTutorialState(TutorialGameState.TargetPractice, 1);
						SpawnStaticAsteroids(4);
						break;
					}
				case TutorialGameState.TargetPractice:
					{
						Globals.TutorialState.AllowTargetMove = true;
						Globals.TutorialState.AllowPrimaryFire = true;
						break;
					}
				case TutorialGameState.TargetPracticeDone:
					{
						ResetStep();
						Globals.TutorialState.AllowTargetMove = false;
						Globals.TutorialState.AllowPrimaryFire = false;
						Globals.ControllingPlayer.Target.Stop();
						WaitMessage = "Press A to Continue";
						ShowTutorialMessage("Again, well done! You are well on your way to acquiring your Guardian "
							+ "Defense Satellite Operation credentials.");
						ScheduleTutorialState(TutorialGameState.Base, 1);
						break;
					}
				case TutorialGameState.Base:
					{
						ShowTutorialMessage("The planetside Guardian Control Base is located in the center of your planetary view.");
						// BasePowerup is also called by Base2, BaseSecondary and Final2 after
						// their own resets.
						Globals.Planet.BasePowerup();
						ScheduleTutorialState(TutorialGameState.Base2, 0);
						break;
					}
				case TutorialGameState.Base2:
					{
						ResetStep();
						ShowTutorialMessage("As your planet suffers more damage, your base will be in danger.");
						// Restores the planet texture, then turns the shields fully off (rate, max
						// and charge 0, level -1) so no shield remains for DestroyPlanet.
						Globals.Planet.ResetTutorialTexture();
						Globals.State.ShieldChargeRate = 0;
						Globals.State.ShieldChargeMax = 0;
						Globals.State.ShieldCharge = 0;
						Globals.Planet.ShieldPowerupLevel = -1;
						Globals.TutorialState.DrawTarget = false;
						Globals.Planet.BasePowerup();
						ScheduleTutorialState(TutorialGameState.DestroyPlanet, 0);
						break;
					}
				case TutorialGameState.DestroyPlanet:
					{
						ResetStep();
						ShowTutorialMessage("If anything reaches the center of the planet and destroys your base the Guardian can no longer operate.");
						// The asteroid spawns at (500, 700) with its default velocity; Update
						// moves to ShipCrashing as soon as Planet.PointEmpty reports the planet's
						// center empty, and the ShipCrashing scheduled after a delay of 20 also
						// ends the step.
						Vector2 p = new Vector2(500, 700);
						Globals.AsteroidManager.SpawnAsteroid(p);
						ScheduleTutorialState(TutorialGameState.ShipCrashing, 20f, true);
						break;
					}
				case TutorialGameState.ShipCrashing:
					{
						// Reached either from Update's direct call or from the scheduled
						// transition; ShipCrashing2 follows after 3.5.
						Globals.Planet.KillPlanet();
						Globals.Satellite.Crash();
						ScheduleTutorialState(TutorialGameState.ShipCrashing2, 3.5f, true);
						break;
					}
				case TutorialGameState.ShipCrashing2:
					{
						// Queues PlanetDeathSequence at once; Update also sets it directly while
						// in this state when Globals.State.DeathSequenceOver is true.
						ScheduleTutorialState(TutorialGameState.PlanetDeathSequence, 0, true);
						ShowTutorialMessage("The satellite will crash to the surface...");
						break;
					}
				case TutorialGameState.PlanetDeathSequence:
					{
						// Waits 1.75 before the failure message in PlanetDestroyed.
						ScheduleTutorialState(TutorialGameState.PlanetDestroyed, 1.75f, true);
						break;
					}
				case TutorialGameState.PlanetDestroyed:
					{
						ShowTutorialMessage("Your home world will be destroyed, and you will be the biggest failure "
							+ "in the history of our great civilization.");
						ScheduleTutorialState(TutorialGameState.BaseSecondary, 1);
						break;
					}
				case TutorialGameState.BaseSecondary:
					{
						// Undoes the crash: the satellite relaunches, the planet is reset, and
						// shields and base are restored as in the Shields and Base steps, with the
						// cursor drawn but not movable.
						ResetStep();
						Globals.TutorialState.DrawSatellite = true;
						Globals.TutorialState.DrawTarget = true;
						Globals.TutorialState.AllowTargetMove = false;
						Globals.Satellite.Launch();
						Globals.Planet.Reset();
						Globals.State.ShieldChargeRate = Constants.BasicShieldChargeRate;
						Globals.State.ShieldChargeMax = 1.0f;
						Globals.State.ShieldCharge = Globals.State.ShieldChargeMax;
						Globals.Planet.ShieldsPowerUp();
						Globals.Planet.BasePowerup();
						ShowTutorialMessage("Fortunately, this is just a simulation. Now it's time to move on to secondary weapon training.");
						ScheduleTutorialState(TutorialGameState.SecondaryTraining1, 1);
						break;
					}
				case TutorialGameState.SecondaryTraining1:
					{
						ResetStep();
						ShowTutorialMessage("Your secondary weapon fires from the Guardian Control Base on the planet surface. "
							+ "Missiles will automatically lock onto the non-targeted threat closest to the targeting cursor.");
						Globals.TutorialState.DrawTarget = true;
						// Destination for the scripted cursor move Update runs during this step,
						// 120 px in from the right edge at ScreenCenter.Y - 142 + 30.
						Globals.TutorialState.TargetPosition = new Vector2(Globals.TitleSafeArea.Right - 120, Constants.ScreenCenter.Y - 142 + 30);
						// 20 missiles cover the demo launches; SecondaryTraining7 and Final2 later
						// set 8.
						Globals.ControllingPlayer.InventoryManager.TutorialMissileInventory = 20;
						// Two asteroids, in the top-left and top-right corners.
						SpawnStaticAsteroids(2);
						ScheduleTutorialState(TutorialGameState.SecondaryTraining2, 0f);
						break;
					}
				case TutorialGameState.SecondaryTraining2:
					{
						// Snaps the cursor to the destination before launch; each SpawnMissile
						// gets null as its second argument, and the sound plays only for a call
						// that returns true.
						Globals.ControllingPlayer.Target.Position = Globals.TutorialState.TargetPosition;
						if (Globals.ProjectileManager.SpawnMissile(Globals.ControllingPlayer, null))
						{
							Globals.SoundManager.PlayRocketStartSound();
						}
						if (Globals.ProjectileManager.SpawnMissile(Globals.ControllingPlayer, null))
						{
							Globals.SoundManager.PlayRocketStartSound();
						}
						ScheduleTutorialState(TutorialGameState.SecondaryTraining3, 10, true);
						break;
					}
				case TutorialGameState.SecondaryTraining3:
					{
						ResetStep();
						ShowTutorialMessage("Nuclear missiles lock directly onto where the targeting cursor is when the missile "
							+ "is launched. They also do tremendous area of effect damage.");
						// Places the cluster 80 px beyond the cursor along the line from the
						// planet: with the planet at (640, 360) and the cursor at (640, 160), the
						// unit direction is (0, -1) and the center becomes (640, 80), around which
						// 5 frozen asteroids are spread within about 60 px.
						Vector2 p = Globals.ControllingPlayer.Target.Position - Globals.Planet.Position;
						p.Normalize();
						p = Globals.ControllingPlayer.Target.Position + p * 80;
						SpawnRandomAsteroidsAt(p, 60, 5);
						ScheduleTutorialState(TutorialGameState.SecondaryTraining4, 0);
						break;
					}
				case TutorialGameState.SecondaryTraining4:
					{
						// The nuke is aimed at the cursor as it is now, before Update steers the
						// cursor toward this new TargetPosition during the step.
						Globals.TutorialState.TargetPosition = new Vector2(Constants.ScreenCenter.X, Constants.ScreenCenter.Y - 142 - 60);
						if (Globals.ProjectileManager.SpawnNuclearMissile(Globals.ControllingPlayer, Globals.ControllingPlayer.Target.Position))
						{
							Globals.SoundManager.PlayRocketStartSound();
						}
						ScheduleTutorialState(TutorialGameState.SecondaryTraining5, 10, true);
						break;
					}
				case TutorialGameState.SecondaryTraining5:
					{
						ResetStep();
						ShowTutorialMessage("The BG4143 Shockwave does not need to lock on to any targets. It will destroy "
							+ "everything visible.");
						// Area 600 triggers the ring rule in SpawnRandomAsteroidsAt, so none of
						// the 25 asteroids is placed within 250 px of the planet's center.
						SpawnRandomAsteroidsAt(Globals.Planet.Position, 600, 25);
						ScheduleTutorialState(TutorialGameState.SecondaryTraining6, 0);
						break;
					}
				case TutorialGameState.SecondaryTraining6:
					{
						// Started at screen center; the sound plays only if Start returns true.
						if (Globals.BigGunShader.Start(Globals.ControllingPlayer, Constants.ScreenCenter))
						{
							Globals.SoundManager.PlayBigGunSound();
						}
						ScheduleTutorialState(TutorialGameState.SecondaryTraining7, 7, true);
						break;
					}
				case TutorialGameState.SecondaryTraining7:
					{
						ResetStep();
						WaitMessage = "Press A to Begin Practice";
						ShowTutorialMessage("Now it's your turn to practice. Destroy the 4 asteroids by moving the targeting cursor "
							+ "nearby and pressing [fire_secondary] to launch missiles.", true);
						SpawnStaticAsteroids(4);
						// 8 missiles for the 4 corner asteroids.
						Globals.ControllingPlayer.InventoryManager.TutorialMissileInventory = 8;
						lastValue = -1;
						ScheduleTutorialState(TutorialGameState.SecondaryPractice, 2);
						break;
					}
				case TutorialGameState.SecondaryPractice:
					{
						// Turns on drawing of satellite and cursor plus movement and secondary
						// fire; Update ends the step when no live asteroid remains.
						Globals.TutorialState.DrawSatellite = true;
						Globals.TutorialState.DrawTarget = true;
						Globals.TutorialState.AllowTargetMove = true;
						Globals.TutorialState.AllowSecondaryFire = true;
						ShowTutorialMessage("");
						break;
					}
				case TutorialGameState.SecondaryPracticeDone:
					{
						Globals.TutorialState.AllowTargetMove = false;
						Globals.TutorialState.AllowSecondaryFire = false;
						// Only projectiles are cleared here rather than the full ResetStep, so
						// explosions and shaders are not reset.
						Globals.ProjectileManager.Reset();
						WaitMessage = "Press A to Continue";
						ShowTutorialMessage("You show great promise.");
						ScheduleTutorialState(TutorialGameState.Hud, 0f);
						break;
					}
				case TutorialGameState.Hud:
					{
						Globals.TutorialState.DrawHud = true;
						ShowTutorialMessage("The HUD shows your currently active primary and secondary weapon and the quantity "
							+ "available for each. The primary weapon display also shows the weapon's charge.");
						ScheduleTutorialState(TutorialGameState.Hud2, 0f);
						break;
					}
				case TutorialGameState.Hud2:
					{
						ShowTutorialMessage("As you fire the primary weapon the charge will drop. If it gets too low you "
							+ "will be unable to fire the weapon until it recharges a bit. So conserve your power.");
						ScheduleTutorialState(TutorialGameState.TractorBeam1, 0f);
						break;
					}
				case TutorialGameState.TractorBeam1:
					{
						ShowTutorialMessage("You can add more powerful weapons to your inventory by harvesting technology "
							+ "dropped from destroyed enemies. The weapons will appear as icons on your screen and "
							+ "you can harvest them using your tractor beam.");
						// The powerup stays put until grabbed; TractorBeam3 counts powerup sprites
						// to detect that.
						SpawnStaticWeaponPowerup();
						ScheduleTutorialState(TutorialGameState.TractorBeam2, 0);
						break;
					}
				case TutorialGameState.TractorBeam2:
					{
						WaitMessage = "Press A to Begin Practice";
						ShowTutorialMessage("Maneuver the targeting cursor nearby the plasma canon and press [tractor_beam] "
							+ "to grab it. The target closest to the cursor will be grabbed.", true);
						ScheduleTutorialState(TutorialGameState.TractorBeam3, 0);
						break;
					}
				case TutorialGameState.TractorBeam3:
					{
						Globals.TutorialState.AllowTargetMove = true;
						Globals.TutorialState.AllowTractorBeam = true;
						ShowTutorialMessage("Use the tractor beam to grab the plasma canon powerup.");
						break;
					}
				case TutorialGameState.TractorBeam4:
					{
						Globals.TutorialState.AllowTargetMove = false;
						Globals.TutorialState.AllowTractorBeam = false;
						WaitMessage = "Press A to Continue";
						ShowTutorialMessage("Well done. Once the powerup reaches your base it's added to your inventory.");
						ScheduleTutorialState(TutorialGameState.WeaponSelect1, 0);
						break;
					}
				case TutorialGameState.WeaponSelect1:
					{
						Globals.TutorialState.AllowPrimarySelect = true;
						Globals.TutorialState.AllowSecondarySelect = true;
						ShowTutorialMessage("Select your primary weapon using [select_primary], and your secondary weapon "
							+ "using [select_secondary]. Practice this now before continuing.", true);
						// A delay of 3 keeps weapon selection enabled before Score1 turns it off.
						ScheduleTutorialState(TutorialGameState.Score1, 3);
						break;
					}
				case TutorialGameState.Score1:
					{
						Globals.TutorialState.AllowPrimarySelect = false;
						Globals.TutorialState.AllowSecondarySelect = false;
						// Called after selection is turned off, so the final test starts with
						// ActivateLaserCanon and ActivateMissiles applied whatever was picked in
						// WeaponSelect1.
						Globals.ControllingPlayer.InventoryManager.ActivateLaserCanon(Globals.ControllingPlayer);
						Globals.ControllingPlayer.InventoryManager.ActivateMissiles(Globals.ControllingPlayer);
						ShowTutorialMessage("You are doing quite well, and your training is nearly complete.");
						ScheduleTutorialState(TutorialGameState.Score2, 0);
						break;
					}
				case TutorialGameState.Score2:
					{
						ShowTutorialMessage("Your Guardian piloting skills are rated based on how well you defend "
							+ "your home world. This rating, or \"score\" is used to track how well "
							+ "you do compared to other pilots.");
						ScheduleTutorialState(TutorialGameState.Score3, 0);
						break;
					}
				case TutorialGameState.Score3:
					{
						ShowTutorialMessage("As you destroy targets, the score you achieve for that target will "
							+ "appear as a floating value in white. You will also receive a bonus score for "
							+ "certain heroic actions. These values will appear in green.");
						SpawnScoreSprite();
						ScheduleTutorialState(TutorialGameState.Final1, 0);
						break;
					}
				case TutorialGameState.Final1:
					{
						ResetStep();
						ShowTutorialMessage("As a final test, several asteroids will be sent towards your planet and you "
							+ "will be required to use your training to stop them before any damage is done. "
							+ "If you succeed you will receive your Guardian piloting credentials.");
						// The planet is reset here, before Final2, so a retry sent from Final3
						// straight to Final2 gets no new planet reset.
						Globals.Planet.Reset();
						ScheduleTutorialState(TutorialGameState.Final2, 0);
						break;
					}
				case TutorialGameState.Final2:
					{
						// Zeroed on every entry, including retries from Final3, which reads it to
						// decide pass or fail.
						Globals.TutorialState.PlanetHits = 0;

						Globals.TutorialState.AllowTargetMove = true;
						Globals.TutorialState.AllowPrimaryFire = true;
						Globals.TutorialState.AllowSecondaryFire = true;
						Globals.TutorialState.AllowTractorBeam = true;
						// Shields are off for the test, while the base is powered up and 8
						// missiles are given.
						Globals.State.ShieldChargeRate = 0;
						Globals.State.ShieldChargeMax = 0;
						Globals.State.ShieldCharge = 0;
						Globals.Planet.BasePowerup();
						Globals.ControllingPlayer.InventoryManager.TutorialMissileInventory = 8;
						// Ten moving asteroids; Update schedules Final3 when none remain alive.
						SpawnRandomMovingAsteroidsAt(Globals.Planet.Position, 360, 10);
						break;
					}
				case TutorialGameState.Final3:
					{
						// Turns the base display back to -1, clears projectiles and switches off
						// every Draw and Allow flag Final2 turned on, before judging the result.
						Globals.Planet.BasePowerupLevel = -1;
						Globals.ProjectileManager.Reset();
						Globals.TutorialState.DrawTarget = false;
						Globals.TutorialState.DrawSatellite = false;
						Globals.TutorialState.DrawHud = false;
						Globals.TutorialState.AllowTargetMove = false;
						Globals.TutorialState.AllowPrimaryFire = false;
						Globals.TutorialState.AllowSecondaryFire = false;
						Globals.TutorialState.AllowTractorBeam = false;

						// Zero hits leads to Final4; any hit sends the player back to Final2,
						// which re-arms everything and spawns a new wave.
						if (Globals.TutorialState.PlanetHits == 0)
						{
							ShowTutorialMessage("You have passed the Guardian training program! You are now a proud member "
								+ "of an elite group of selfless heroes who have dedicated their lives to keeping their world safe from harm.");
							ScheduleTutorialState(TutorialGameState.Final4, 0f);
						}
						else
						{
							ShowTutorialMessage("You have failed to protect the planet. You'd better try that again.");
							ScheduleTutorialState(TutorialGameState.Final2, 0f);
						}
						break;
					}
				case TutorialGameState.Final4:
					{
						Globals.Game.CameraToMenu();
						ShowTutorialMessage("So what are you waiting for soldier! Get out there and save your world!");
						// A delay of 3 before Menu switches to the main menu game state.
						ScheduleTutorialState(TutorialGameState.Menu, 3);
						break;
					}
				case TutorialGameState.Menu:
					{
						Globals.Game.SetGameState(GameState.MainMenu);
						break;
					}
			}
		}
		#endregion

		#region Update
		/// <summary>
		/// Brains of the tutorial, controls what happens in each screen
		/// </summary>
		public void Update(GameTime gameTime)
		{
			// *** targeting cursor movement ***
			if (Globals.TutorialState.TutorialState == TutorialGameState.TargetMove
				|| Globals.TutorialState.TutorialState == TutorialGameState.SecondaryTraining1
				|| Globals.TutorialState.TutorialState == TutorialGameState.SecondaryTraining4)
			{
				// In the three scripted-move steps the cursor is accelerated at 2250 (4500 * 0.5)
				// along the unit direction to TargetPosition; once within 5 px it is snapped onto
				// it with velocity and acceleration zeroed. A cursor 300 px left of its
				// destination is pushed right until the gap falls under 5.
				Vector2 d = Globals.TutorialState.TargetPosition - Globals.ControllingPlayer.Target.Position;
				if (d.Length() < 5)
				{
					Globals.ControllingPlayer.Target.Velocity = Vector2.Zero;
					Globals.ControllingPlayer.Target.Acceleration = Vector2.Zero;
					Globals.ControllingPlayer.Target.Position = Globals.TutorialState.TargetPosition;
				}
				else
				{
					d.Normalize();
					Globals.ControllingPlayer.Target.Acceleration = d * 4500f * 0.5f;
				}
			}

			// *** primary weapon alignment ***
			// dead center is the middle of the left hand asteroid
			if (Globals.TutorialState.TutorialState == TutorialGameState.TargetTargeted
				&& Tools.LineCircleIntersect(new Vector2(900, Constants.ScreenCenter.Y - 142 + 10), 2,
				Globals.Satellite.Position, Globals.ControllingPlayer.Target.Position))
			{
				// Stops the satellite at the moment of alignment so it is still in place when
				// TargetFire fires.
				Globals.Satellite.Stop = true;
				ScheduleTutorialState(TutorialGameState.TargetLinedUp, 0, true);
			}
			if (Globals.TutorialState.TutorialState == TutorialGameState.TargetTargeted2
				&& Tools.LineCircleIntersect(new Vector2(900, Constants.ScreenCenter.Y - 142 + 10), 2,
				Globals.Satellite.Position, Globals.ControllingPlayer.Target.Position))
			{
				// Here the satellite keeps orbiting; TargetLinedUp2 fires as soon as it is
				// entered.
				ScheduleTutorialState(TutorialGameState.TargetLinedUp2, 0, true);
			}


			if (Globals.TutorialState.TutorialState == TutorialGameState.TargetCursorMove)
			{
				// A transition is already queued; returning keeps the count from scheduling it
				// again every frame until SetTutorialState clears the target.
				if (Globals.TutorialState.TargetTutorialState != TutorialGameState.None)
				{
					return;
				}

				// Counts asteroids still alive: not Free and with DieTime still below 0.
				int sum = 0;
				foreach (Sprite s in Globals.AsteroidManager.Sprites)
				{
					if (!s.Free && s.DieTime < 0)
					{
						float mag = (Globals.ControllingPlayer.Target.Position - s.Position).Length();
						// Within three times the scaled collision radius of the cursor an asteroid
						// is killed by setting Life and DieTime to 0, which also drops it from
						// this count on later frames.
						if (mag < Constants.AsteroidCollisionRadius * s.Scale * 3)
						{
							s.Life = 0;
							s.DieTime = 0;
						}
						else
						{
							++sum;
						}
					}
				}

				// None left: beep, queue TargetCursorMoveDone after a delay of 2, and pass an
				// empty message.
				if (sum == 0)
				{
					Globals.SoundManager.PlaySound("tracking_beep");
					ScheduleTutorialState(TutorialGameState.TargetCursorMoveDone, 2, true);
					// Overrides the true set by the noWait schedule, leaving Waiting false while
					// the delay runs.
					Globals.TutorialState.Waiting = false;
					ShowTutorialMessage("");
				}
				else if (sum != lastValue)
				{
					// The opening count of 4 plays no beep; each later change does, so going from
					// 4 to 3 beeps and shows the 3 asteroids message.
					if (sum != 4)
					{
						Globals.SoundManager.PlaySound("tracking_beep");
					}
					lastValue = sum;
					// Singular wording for exactly 1, plural for any other count.
					if (lastValue == 1)
					{
						ShowTutorialMessage(string.Format("Move the targeting cursor over 1 asteroid.", lastValue));
					}
					else
					{
						ShowTutorialMessage(string.Format("Move the targeting cursor over {0} asteroids.", lastValue));
					}
				}
			}
			// *** target asteroids practice *** 
			if (Globals.TutorialState.TutorialState == TutorialGameState.TargetPractice)
			{
				if (Globals.TutorialState.TargetTutorialState != TutorialGameState.None)
				{
					return;
				}

				// Only counts here; the asteroids are destroyed by the player's primary fire,
				// which this step allows.
				int sum = 0;
				foreach (Sprite s in Globals.AsteroidManager.Sprites)
				{
					if (!s.Free && s.DieTime < 0)
					{
						++sum;
					}
				}

				if (sum == 0)
				{
					ScheduleTutorialState(TutorialGameState.TargetPracticeDone, 2, true);
					// As in the cursor practice, Waiting is put back to false after the noWait
					// schedule.
					Globals.TutorialState.Waiting = false;
					ShowTutorialMessage("");
				}
				else if (sum != lastValue)
				{
					lastValue = sum;
					if (lastValue == 1)
					{
						ShowTutorialMessage(string.Format("Destroy 1 asteroid.", lastValue));
					}
					else
					{
						ShowTutorialMessage(string.Format("Destroy {0} asteroids.", lastValue));
					}
				}
			}

			//*** destroy planet
			if (Globals.TutorialState.TutorialState == TutorialGameState.DestroyPlanet)
			{
				// Leaves DestroyPlanet directly, without scheduling, as soon as the planet's
				// center point is empty.
				if (Globals.Planet.PointEmpty(Globals.Planet.Position))
				{
					SetTutorialState(TutorialGameState.ShipCrashing);
				}
			}

			if (Globals.TutorialState.TutorialState == TutorialGameState.ShipCrashing2)
			{
				// Sets PlanetDeathSequence directly once Globals.State.DeathSequenceOver is true.
				if (Globals.State.DeathSequenceOver)
				{
					SetTutorialState(TutorialGameState.PlanetDeathSequence);
				}
			}

			// *** secondary weapon practice *** 
			if (Globals.TutorialState.TutorialState == TutorialGameState.SecondaryPractice)
			{
				if (Globals.TutorialState.TargetTutorialState != TutorialGameState.None)
				{
					return;
				}

				int sum = 0;
				foreach (Sprite s in Globals.AsteroidManager.Sprites)
				{
					if (!s.Free && s.DieTime < 0)
					{
						++sum;
					}
				}

				if (sum == 0)
				{
					// Waiting is left as the noWait schedule set it.
					ScheduleTutorialState(TutorialGameState.SecondaryPracticeDone, 2, true);
					ShowTutorialMessage("");
				}
				else if (sum != lastValue)
				{
					lastValue = sum;
					if (lastValue == 1)
					{
						ShowTutorialMessage(string.Format("Destroy 1 asteroid.", lastValue));
					}
					else
					{
						ShowTutorialMessage(string.Format("Destroy {0} asteroids.", lastValue));
					}
				}
			}

			// *** tractor beam practice *** 
			if (Globals.TutorialState.TutorialState == TutorialGameState.TractorBeam3)
			{
				if (Globals.TutorialState.TargetTutorialState != TutorialGameState.None)
				{
					return;
				}

				int sum = 0;
				// Counts powerups instead of asteroids, and shows no count message; the step ends
				// when no live powerup remains.
				foreach (Sprite s in Globals.PowerupManager.PowerupSprites)
				{
					if (!s.Free && s.DieTime < 0)
					{
						++sum;
					}
				}

				if (sum == 0)
				{
					ScheduleTutorialState(TutorialGameState.TractorBeam4, 2, true);
					ShowTutorialMessage("");
				}
			}

			// *** target asteroids final ***
			if (Globals.TutorialState.TutorialState == TutorialGameState.Final2)
			{
				if (Globals.TutorialState.TargetTutorialState != TutorialGameState.None)
				{
					return;
				}

				// Same count as the practices, here over the moving asteroids; reaching zero
				// schedules Final3, where PlanetHits decides the outcome.
				int sum = 0;
				foreach (Sprite s in Globals.AsteroidManager.Sprites)
				{
					if (!s.Free && s.DieTime < 0)
					{
						++sum;
					}
				}

				if (sum == 0)
				{
					ScheduleTutorialState(TutorialGameState.Final3, 2, true);
					ShowTutorialMessage("");
				}
				else if (sum != lastValue)
				{
					lastValue = sum;
					if (lastValue == 1)
					{
						ShowTutorialMessage(string.Format("Destroy 1 asteroid.", lastValue));
					}
					else
					{
						ShowTutorialMessage(string.Format("Destroy {0} asteroids.", lastValue));
					}
				}
			}
		}
		#endregion
	}
}
