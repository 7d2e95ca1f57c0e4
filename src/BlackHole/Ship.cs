using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BlackHole;

namespace BlackHole
{
	//this class contains everything that belongs to each game ship
	public class Ship
	{
		
		#region Fields

		/// <summary>
		/// Player velocity is clamped to plus or minus this each tick before motion is computed, so
		/// the power loss per interval is at most round(2) * 2 = 4.
		/// </summary>
		private const int 			SHIP_VELOCITY_MAX = 2;
		private const int 			PLAYER_BEGIN_POWER_LEVEL = 100;
		/// <summary>
		/// Tick intervals below are counted in calls to UpdateShip; each counter is decremented
		/// once per call and the power step fires only when it reaches exactly zero.
		/// </summary>
		private const int 			PLAYER_POWER_GAIN_INTERVAL = 300;
		private const int 			PLAYER_POWER_LOSS_INTERVAL = 150;
		private const int			DRONE_BEGIN_POWER_LEVEL = 40;
		private const int			DRONE_POWER_GAIN_INTERVAL = 500;
		private const int			DRONE_POWER_LOSS_INTERVAL = 150;
		private const int			DRONE_MOVE_SPEED = 1;
		private const int			DRONE_FRIGATE_BEGIN_POWER_LEVEL = 300;
		private const int			DRONE_FRIGATE_POWER_GAIN_INTERVAL = 250;
		private const int			DRONE_FRIGATE_POWER_LOSS_INTERVAL = 100;
		private const float			DRONE_ROTATION_SPEED = 0.02f;
		private const float			DRONE_FRIGATE_MOVE_SPEED = 0.5f;
		private const float			DRONE_FRIGATE_ROTATION_SPEED = 0.005f;
		/// <summary>
		/// Spread of frigate shots in pixels; AimDroneFrigateTurrets offsets each aim by less than
		/// this on each axis.
		/// </summary>
		private const int			DRONE_FRIGATE_ACCURACY = 50;
		
		private Game1				game;
		private Vector2 			_droneFrigateTargetVector;
		private bool				_isDead = false;
		private int					_ticksUntilPowerGain;
		private int					_ticksUntilPowerLoss;
		private int					_powerLevel;
		private int					_powerLevelGain;
		private float				_shipVelocity;
		private float				_rotation;
		private string				_shipType;
		private string				_causeOfDeath; //Used for END Screens 
		private Vector2				_textureOrigin;
		private Vector2				_physicalOrigin;
		private Vector2				_location; 
		private Texture2D			_texture;
		private Rectangle			_sourceRectangle;
		private Circle				_circle;
		private List<Turret>		_turrets;
		
		#endregion
		
		#region Properties

		public Vector2 droneFrigateTargetVector
		{
			get {return this._droneFrigateTargetVector;}
			set {this._droneFrigateTargetVector = value;}
		}

		public bool isDead
		{
			get {return this._isDead;}
			set {this._isDead = value;}
		}
		public int ticksUntilPowerGain
		{
			get {return this._ticksUntilPowerGain;}
			set {this._ticksUntilPowerGain = value;}
		}
		public int ticksUntilPowerLoss
		{
			get {return this._ticksUntilPowerLoss;}
			set {this._ticksUntilPowerLoss = value;}
		}
		public int powerLevel
		{
			get {return this._powerLevel;}
			set {this._powerLevel = value;}
		}
		public int powerLevelGain
		{
			get {return this._powerLevelGain;}
			set {this._powerLevelGain = value;}
		}
		public float shipVelocity
		{
			get {return this._shipVelocity;}
			set {this._shipVelocity = value;}
		}
		public float rotation
		{
			get {return this._rotation;}
			set {this._rotation = value;}
		}
		public string shipType
		{
			get {return this._shipType;}
			set {this._shipType = value;}
		}
		public string causeOfDeath
		{
			get {return this._causeOfDeath;}
			set {this._causeOfDeath = value;}
		}
		public Vector2 textureOrigin
		{
			get {return this._textureOrigin;}
			set {this._textureOrigin = value;}
		}
		public Vector2 physicalOrigin
		{
			get {return this._physicalOrigin;}
			set {this._physicalOrigin = value;}
		}
		public Vector2 location
		{
			get {return this._location;}
			set {this._location = value;}
		}
		public Texture2D texture
		{
			get {return this._texture;}
			set {this._texture = value;}
		}
		public Rectangle sourceRectangle
		{
			get {return this._sourceRectangle;}
			set {this._sourceRectangle = value;}
		}
		public Circle circle
		{
			get {return this._circle;}
			set {this._circle = value;}
		}
		public List<Turret> turrets
		{
			get {return this._turrets;}
			set {this._turrets = value;}
		}

		#endregion

		#region Constructor
		/// <summary>
		/// Ship type is a string matched against "Player", "Drone" and "DroneFrigate"; any other
		/// value leaves texture unset and the texture reads after the switch will fail.
		/// </summary>
		public Ship (string ShipType, Vector2 Location, Game1 Game)
		{

			//set reference to game1 object
			game = Game;

			//set reference to ship type
			shipType = ShipType;

			//initialize list of turrets
			turrets = new List<Turret>();
			
			//set reference to instances of textures
			switch (shipType)
			{
			case "Player":
				texture = game.Content.Load<Texture2D>("PlayerTexture");
				
				//set reference to player specific variables
				powerLevel = PLAYER_BEGIN_POWER_LEVEL;
				rotation = 0;
				ticksUntilPowerGain = PLAYER_POWER_GAIN_INTERVAL;
				ticksUntilPowerLoss = PLAYER_POWER_LOSS_INTERVAL;
				
				//set reference to player turrets
				turrets.Add(new Turret(new Vector2(16, 12), game, this));
				turrets.Add(new Turret(new Vector2(31, 12), game, this));
				break;
			case "Drone":
				texture = game.Content.Load<Texture2D>("DroneTexture");
				
				//set reference to drone specific variables
				powerLevel = DRONE_BEGIN_POWER_LEVEL;
				rotation = 0;
				ticksUntilPowerGain = DRONE_POWER_GAIN_INTERVAL;
				ticksUntilPowerLoss = DRONE_POWER_LOSS_INTERVAL;
				break;
			case "DroneFrigate":
				texture = game.Content.Load<Texture2D>("DroneFrigateTexture");
				
				//set reference to drone frigate specific variables
				powerLevel = DRONE_FRIGATE_BEGIN_POWER_LEVEL;
				ticksUntilPowerGain = DRONE_FRIGATE_POWER_GAIN_INTERVAL;
				ticksUntilPowerLoss = DRONE_FRIGATE_POWER_LOSS_INTERVAL;
				
				//set reference to frigate turrets
				turrets.Add(new Turret(new Vector2(7, 7), game, this));
				turrets.Add(new Turret(new Vector2(22, 22), game, this));
				
				//set initial frigate target and rotation values
				droneFrigateTargetVector = new Vector2(game.data.numGen.Next(100, 701), game.data.numGen.Next(100, 701));
				// physicalOrigin is still its default here because it is assigned after the
				// switch, so this first heading is measured from the zero vector.
				rotation = Utility.FindTargetRotation(physicalOrigin, droneFrigateTargetVector);
				
				//set initial frigate rotation
				SteerDroneFrigate();
				
				break;
			}
			
			//set initial position
			location = Location;
			
			
			//set reference to source rectangle for texture
			sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
			
			//set texture origin to middle of spritesheet
			textureOrigin = new Vector2(texture.Width / 2, texture.Height / 2);

			//set reference to physical origin (where game thinks top of ship is, therefore starting point for turrets)
			physicalOrigin = (location);
			
			//set reference to circle
			circle = new Circle(texture.Width / 2, physicalOrigin);
			
			//adjust turret location to match initial ship location
			//And set reference to initial ship rotation
			if (shipType == "Player" || shipType == "DroneFrigate")
			{
				// Turret offsets are given relative to the texture's top left corner; shifting by
				// Location minus half the texture size places them on the ship centred at
				// Location. For a 48 by 24 texture at (400, 300) the shift is (376, 288), so the
				// turret at (16, 12) lands at (392, 300).
				Vector2 locationAdjustmentVector = new Vector2((Location.X - (texture.Width / 2)), (Location.Y - (texture.Height / 2)));
				
				foreach(Turret t in turrets)
				{
					t.location += locationAdjustmentVector;
					t.rotatedLocation = Utility.RotatePointAroundOrigin(t.location, physicalOrigin, rotation);
				}
			}
			
			
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Called once per frame for every ship; power gain, power loss, motion, turret updates and
		/// death checks happen in that order, so deaths are judged on the position after this
		/// frame's move.
		/// </summary>
		public void UpdateShip ()
		{
			//Set ship power gain based on distance from black hole
			float distanceToCenter = Utility.DistanceBetweenPoints(physicalOrigin, game.data.blackHolePlatform.physicalOrigin);
			
			// Power gain bands by distance from the platform centre: beyond 500 gives 2, 250 to
			// 500 gives 4, 100 to 250 gives 6, 100 or closer gives 8. The bands do not overlap, so
			// exactly one assignment wins.
			if(distanceToCenter > 500)
				powerLevelGain = 2;
			if(distanceToCenter <= 500  && distanceToCenter > 250)
				powerLevelGain = 4;
			if(distanceToCenter <= 250  && distanceToCenter > 100)
				powerLevelGain = 6;
			if(distanceToCenter <= 100)
				powerLevelGain = 8;
			
			//Power up system
			ticksUntilPowerGain--;
			if(ticksUntilPowerGain == 0)
			{
				powerLevel += powerLevelGain;
				switch(shipType)
				{
				case "Drone":
					ticksUntilPowerGain = DRONE_POWER_GAIN_INTERVAL;
					break;
				case "DroneFrigate":
					ticksUntilPowerGain = DRONE_FRIGATE_POWER_GAIN_INTERVAL;
					break;
				case "Player":
					ticksUntilPowerGain = PLAYER_POWER_GAIN_INTERVAL;
					break;
				}
			}
			
			//Power loss system
			ticksUntilPowerLoss--;
			if(ticksUntilPowerLoss == 0)
			{
				switch(shipType)
				{
				case "Drone":
					powerLevel -= 5;
					ticksUntilPowerLoss = DRONE_POWER_LOSS_INTERVAL;
					break;
				case "DroneFrigate":
					powerLevel -= 2;
					ticksUntilPowerLoss = DRONE_FRIGATE_POWER_LOSS_INTERVAL;
					break;
				case "Player":
					// Player loss is twice the rounded speed, so any speed below 0.5 costs nothing
					// and full speed costs 4 every 150 ticks.
					powerLevel -= (int)Math.Abs(Math.Round(shipVelocity) * 2);
					ticksUntilPowerLoss = PLAYER_POWER_LOSS_INTERVAL;
					break;
				}
			}


			//update ship motion
			MoveShip();

			//if dealing with player ship or DroneFrigate, update turrets
			if (shipType == "Player" || shipType == "DroneFrigate")
			{
				foreach(Turret t in turrets)
				{
					t.UpdateTurret();
				}
			}

			//Check for Always relevant death cases
			//Run out of power
			if(powerLevel <= 0)
			{
				ExplodeShip();
				// A collision already sets the player's cause before this check runs, so it is
				// kept rather than overwritten with out of power.
				if (causeOfDeath != "Drone Collision" && causeOfDeath != "Drone Frigate Collision")
				 causeOfDeath = "Out of Power";
				game.data.effectsList.Add(new Effect(5, 15, location, "Explosion", game));
			}
				
			//Win the game!
			if(powerLevel >= 300 && shipType == "Player")
			{
				game.data.gameIsWon = true;
				game.data.ChangeGameState("ViewingScoreScreen");
			}
			
			//Ran into black hole
			if(circle.IsIntersecting(game.data.blackHole.circle))
			{
				ExplodeShip();
				causeOfDeath = "Ran Into Black Hole";
				game.data.effectsList.Add(new Effect(5, 15, location, "Explosion", game));
			}
			
			//check for drone ship collisions with player
			if (shipType == "Drone")
			{
				// Ramming costs the player 25 power and destroys the drone; the player's cause of
				// death is recorded only when this hit takes power to zero or below.
				if (circle.IsIntersecting(game.data.player.circle))
				{
					game.data.player.powerLevel -= 25;
					if (game.data.player.powerLevel <= 0)
						game.data.player.causeOfDeath = "Drone Collision";
					game.data.effectsList.Add(new Effect(5, 15, location, "Explosion", game));
					ExplodeShip();
				}
			}
			
			//check for drone ship frigate collisions with player
			// Deal with targeting
			// Move Drone Frigate
			if (shipType == "DroneFrigate")
			{
				if (circle.IsIntersecting(game.data.player.circle))
				{
					// A frigate collision costs the player 100 power, four times a drone hit.
					game.data.player.powerLevel -= 100;
					if (game.data.player.powerLevel <= 0)
						game.data.player.causeOfDeath = "Drone Frigate Collision";
					game.data.effectsList.Add(new Effect(5, 15, location, "Explosion", game));
					ExplodeShip();
					return;
				}
				
				// A new waypoint is drawn once the frigate is within its turning radius (speed over
				// turn rate, 100 pixels) of the current one, so a waypoint inside its turning
				// circle, which it could only circle, still counts as reached.
				if(Utility.DistanceBetweenPoints(physicalOrigin, droneFrigateTargetVector) <= DRONE_FRIGATE_MOVE_SPEED / DRONE_FRIGATE_ROTATION_SPEED)
				{
					droneFrigateTargetVector = new Vector2(game.data.numGen.Next(100, 701), game.data.numGen.Next(100, 701));
				}
				
				SteerDroneFrigate();
				
				AimDroneFrigateTurrets();
				
				foreach (Turret t in turrets)
				{
					// Frigate turrets fire every frame; any rate limit has to come from
					// Turret.Fire.
					t.Fire();
				}
			}
			
		}

		private void MoveShip()
		{
			switch (shipType)
			{
			case "Player":

				//apply motion restrictions
				if (shipVelocity > SHIP_VELOCITY_MAX) shipVelocity = SHIP_VELOCITY_MAX;
				if (shipVelocity < -SHIP_VELOCITY_MAX) shipVelocity = -SHIP_VELOCITY_MAX;

				//calculate rotating vector
				MathHelper.WrapAngle(rotation);

				// WrapAngle returns a new value and its result is discarded, so rotation is used
				// unwrapped here; cos and sin are periodic so the heading is unaffected.
				Vector2 motionComponent = new Vector2 ((float) Math.Cos(rotation) * shipVelocity, (float) Math.Sin(rotation) * shipVelocity);

				Vector2 gravityComponent = new Vector2 ();
				// Gravity is applied per axis with equal magnitude toward the black hole, so the
				// pull points diagonally rather than along the line to the centre.
				if(game.data.blackHole.circle.center.X >= circle.center.X)
					gravityComponent.X = Utility.FindActualGravitationalPull(this, game.data.blackHole);
				if(game.data.blackHole.circle.center.X < circle.center.X)
					gravityComponent.X = -Utility.FindActualGravitationalPull(this, game.data.blackHole);
				
				//notice the Y axis is inverted in 2D
				if(game.data.blackHole.circle.center.Y >= circle.center.Y)
					gravityComponent.Y = Utility.FindActualGravitationalPull(this, game.data.blackHole);
				if(game.data.blackHole.circle.center.Y < circle.center.Y)
					gravityComponent.Y = -Utility.FindActualGravitationalPull(this, game.data.blackHole);
				
				motionComponent += gravityComponent;
				
				//Apply Motion to the various spatial markers
				physicalOrigin += motionComponent;
				location += motionComponent;
				circle.center += motionComponent;

				//similarly apply motion to turrets
				foreach (Turret t in turrets)
				{
					t.location += motionComponent;
					// Turrets keep an unrotated location and derive rotatedLocation from it every
					// frame, so rotation errors never accumulate.
					t.rotatedLocation = Utility.RotatePointAroundOrigin(t.location, physicalOrigin, rotation);
				}

				break;
			case "Drone":
				MathHelper.WrapAngle(rotation);

				//adjust drone rotation only

				SteerDrone();

				Vector2 droneMotionComponent = new Vector2 ((float) Math.Cos(rotation) * DRONE_MOVE_SPEED, (float) Math.Sin(rotation) * DRONE_MOVE_SPEED);
				
				//apply drone motion only

				physicalOrigin += droneMotionComponent;
				location += droneMotionComponent;
				circle.center += droneMotionComponent;

				break;
			case "DroneFrigate":
				MathHelper.WrapAngle(rotation);
				
				Vector2 droneFrigateMotionComponent = new Vector2 ((float) Math.Cos(rotation) * DRONE_FRIGATE_MOVE_SPEED, (float) Math.Sin(rotation) * DRONE_FRIGATE_MOVE_SPEED);
				
				physicalOrigin += droneFrigateMotionComponent;
				location += droneFrigateMotionComponent;
				circle.center += droneFrigateMotionComponent;
				
				foreach (Turret t in turrets)
				{
					t.location += droneFrigateMotionComponent;
					t.rotatedLocation = Utility.RotatePointAroundOrigin(t.location, physicalOrigin, rotation);
				}
				
				break;
			}

		}
		
		/// <summary>
		/// Turns the drone toward the player by at most DRONE_ROTATION_SPEED radians per frame,
		/// snapping to the exact target when closer than one step. Angles are compared without
		/// wrapping, so near the wrap point the drone may turn the long way round.
		/// </summary>
		private void SteerDrone()
		{
			float targetRotation = Utility.FindTargetRotation(location, game.data.player.location);

			if (rotation != (targetRotation))
			{
				if (rotation < targetRotation)
				{
					if (rotation + DRONE_ROTATION_SPEED > targetRotation)
						rotation = targetRotation;
					else
						rotation = rotation + DRONE_ROTATION_SPEED;
				}
				
				if (rotation > targetRotation)
				{
					if (rotation - DRONE_ROTATION_SPEED < targetRotation)
						rotation = targetRotation;
					else
						rotation = rotation - DRONE_ROTATION_SPEED;
				}
			}
		}

		/// <summary>
		/// Same stepped turn as SteerDrone, toward the frigate's waypoint at the slower frigate
		/// rate.
		/// </summary>
		private void SteerDroneFrigate()
		{
			float targetRotation = Utility.FindTargetRotation(location, droneFrigateTargetVector);
			
			if (rotation != (targetRotation))
			{
				if (rotation < targetRotation)
				{
					if (rotation + DRONE_FRIGATE_ROTATION_SPEED > targetRotation)
						rotation = targetRotation;
					else
						rotation = rotation + DRONE_FRIGATE_ROTATION_SPEED;
				}
				
				if (rotation > targetRotation)
				{
					if (rotation - DRONE_FRIGATE_ROTATION_SPEED < targetRotation)
						rotation = targetRotation;
					else
						rotation = rotation - DRONE_FRIGATE_ROTATION_SPEED;
				}
			}
		}

		private void AimDroneFrigateTurrets()
		{
			foreach (Turret t in turrets)
			{
				// Each turret aims at the player's centre offset by up to 49 pixels on each axis,
				// with the sign chosen roughly evenly, so shots scatter around the player.
				float shotXAdjust = game.data.numGen.Next(0, DRONE_FRIGATE_ACCURACY);
				if (game.data.numGen.Next(0, 101) >= 50)
					shotXAdjust = -shotXAdjust;
				
				float shotYAdjust = game.data.numGen.Next(0, DRONE_FRIGATE_ACCURACY);
				if (game.data.numGen.Next(0, 101) >= 50)
					shotYAdjust = -shotYAdjust;
				
				Vector2 shotAdjustVector = game.data.player.physicalOrigin + new Vector2(shotXAdjust, shotYAdjust);

				t.RotateToTarget(shotAdjustVector);
			}
		}

		/// <summary>
		/// Marks the ship dead for removal by the caller; the player case also ends the round by
		/// switching to the score screen.
		/// </summary>
		public void ExplodeShip()
		{
			switch(shipType)
			{
			case "Player":
				game.data.ChangeGameState("ViewingScoreScreen");
				break;
			case "Drone":
				game.data.effectsList.Add(new Effect(5, 15, location, "DroneExplode", game));
				game.data.droneExplosion.Play();
				break;
			case "DroneFrigate":
				game.data.droneFrigateExplosion.Play();
				break;
			}
			isDead = true;
		}
		#endregion
	}
}
