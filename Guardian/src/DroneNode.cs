/*
 * Grows a tree of drone nodes that chases enemy targets. Each childless tip node steers toward its
 * target. After 0.25 s the tip spawns a child that inherits its motion and target, then stops
 * moving itself, so only the newest nodes advance while older ones stay behind as dots. Nodes
 * flagged with CheckSplit can branch extra children toward nearby enemies. Update and Draw recurse
 * through Children. GetSaveData and SetSaveData serialise the whole subtree, and RestoreTargetNode
 * reconnects a particle to its node by ID.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AlvaVio.Sprites;

namespace Guardian
{
    public class DroneNode : Sprite
    {
        /// <summary>
        /// Marker sprite drawn over the target; it is looked up from the sprite sheet on the first
        /// Draw that has a live target, then cached.
        /// </summary>
        private SpriteDefinition targetTexture;
        /// <summary>
        /// Seconds accumulated while this node has no children; at 0.25 the node spawns its child,
        /// and having a child keeps the timer branch from running again.
        /// </summary>
        private float childSpawnTime;

        /// <summary>
        /// Desired velocity computed by ChaseTarget: the unit direction to the predicted intercept,
        /// scaled to 300.
        /// </summary>
        public Vector2 GoalVelocity;
        /// <summary>
        /// Predicted point where the target will be when this node reaches it, recomputed on every
        /// ChaseTarget call.
        /// </summary>
        public Vector2 InterceptPosition;
        public float NodeChance;

        /// <summary>
        /// When true the node keeps looking for nearby enemies each Update even after it has a
        /// child, and branches toward them; it also selects the red or green dot colour in Draw.
        /// </summary>
        public bool CheckSplit;
        /// <summary>
        /// Depth counter along the chain: each spawned child gets its parent's value plus one, and
        /// a node whose value is a multiple of ten becomes a split point after spawning.
        /// </summary>
        public int ChildID;

        public List<DroneNode> Children;

        public DroneNode()
        {
            Children = new List<DroneNode>();
            childSpawnTime = 0.0f;
        }

        /// <summary>
        /// Builds a save record for this node and, recursively, for every descendant, so saving the
        /// root captures the whole tree.
        /// </summary>
        public DroneNodeSaveData GetSaveData()
        {
            DroneNodeSaveData dns = new DroneNodeSaveData();
            dns.SpriteData = base.GetSaveData();
            dns.CheckSplit = this.CheckSplit;
            dns.ChildID = this.ChildID;
            dns.ChildSpawnTime = this.childSpawnTime;
            dns.GoalVelocity = Vector2SaveData.FromVector2(this.GoalVelocity);
            dns.InterceptPosition = Vector2SaveData.FromVector2(this.InterceptPosition);
            dns.NodeChance = this.NodeChance;

            dns.Children = new List<DroneNodeSaveData>();

            foreach (DroneNode child in this.Children)
            {
                dns.Children.Add(child.GetSaveData());
            }

            return dns;
        }

        /// <summary>
        /// Rebuilds a node and its entire subtree from a save record; Children must exist before
        /// SetSaveData runs because that method appends the restored children.
        /// </summary>
        public DroneNode(DroneNodeSaveData saveData)
        {
            Children = new List<DroneNode>();
            SetSaveData(saveData);
        }

        public void SetSaveData(DroneNodeSaveData saveData)
        {
            base.SetSaveData(saveData.SpriteData);
            CheckSplit = saveData.CheckSplit;
            ChildID = saveData.ChildID;
            childSpawnTime = saveData.ChildSpawnTime;
            GoalVelocity = saveData.GoalVelocity.AsVector2();
            InterceptPosition = saveData.InterceptPosition.AsVector2();
            NodeChance = saveData.NodeChance;

            // Only a positive TargetID is looked up; the live target object is resolved by ID
            // through the game.
            if (TargetID > 0)
            {
                Target = Globals.Game.FindTargetByID(TargetID);
            }

            for (int i = 0; i < saveData.Children.Count; i++)
            {
                Children.Add(new DroneNode(saveData.Children[i]));
            }
            
        }

        /// <summary>
        /// Depth-first search of this subtree for the node whose ID matches particle.TargetNodeID.
        /// On a match it links the particle to that node and returns true, which ends the search in
        /// every caller up the tree. It returns false when no node in the subtree matches.
        /// </summary>
        public bool RestoreTargetNode(DroneParticle particle)
        {
            if (ID == particle.TargetNodeID)
            {
                particle.TargetNode = this;
                return true;
            }
            else
            {
                foreach (DroneNode node in Children)
                {
                    if (node.RestoreTargetNode(particle))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Creates and initializes a blank child; SpawnChild is what copies position, motion and
        /// target into it.
        /// </summary>
        public DroneNode AddChild()
        {
            DroneNode node = new DroneNode();
            node.Initialize();
            Children.Add(node);
            
            return node;
        }

        /// <summary>
        /// Releases the target by clearing its Targeted flag, and sets this node's DieTime to -1,
        /// which fails the DieTime &gt;= 0 dying checks used in this code.
        /// </summary>
        public void ClearTarget()
        {
            this.HasTarget = false;

            if (this.Target != null)
            {
                this.Target.Targeted = false;
                this.Target = null;
            }

            this.DieTime = -1;
        }

        /// <summary>
        /// Resets descendants first so each one clears its own target flag, then drops them and
        /// returns this node to an unsplit, untargeted tip.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].Reset();
            }

            Children.Clear();
            CheckSplit = false;
            ClearTarget();
        }
    
        /// <summary>
        /// Follows the single-child chain to its tip and returns it; returns null as soon as any
        /// node on the way has two or more children.
        /// </summary>
        public DroneNode GetHeadNode()
        {
            if (Children.Count == 0)
            {
                return this;
            }
            else if (Children.Count == 1)
            {
                return Children[0].GetHeadNode();
            }
            return null;
        }

        private void ChaseTarget()
        {
            if (Target == null)
            {
                return;
            }

            // A target that has been freed or has started dying is dropped instead of chased.
            if (Target.Free || Target.DieTime >= 0.0f)
            {
                ClearTarget();
                return;
            }

            Vector2 targetVelocity = Target.Velocity;
            Vector2 targetPosition = Target.Position;

            // Closing time is the distance divided by the relative speed. Example: drone at rest
            // at (0,0), target at (100,0) moving at (0,10); relative speed is 10 and distance is
            // 100, so time is 10 and the intercept below is (100,100).
            Vector2 adjustedVelocity = targetVelocity - this.Velocity;
            Vector2 distance = targetPosition - this.Position;
            float time = distance.Length() / adjustedVelocity.Length();
            
            // Predicted position
            InterceptPosition = targetPosition + (targetVelocity * time);

            // Correct trajectory
            Vector2 intercept = InterceptPosition - Position;
            float interceptAngle = (float)Math.Atan2(intercept.Y, intercept.X);
            GoalVelocity = new Vector2((float)Math.Cos(interceptAngle),
                                                  (float)Math.Sin(interceptAngle));
            GoalVelocity.Normalize();
            // GoalVelocity ends up as a vector of length 300 pointing toward the intercept.
            GoalVelocity *= 300.0f;

            // Rotate to face goal velocity
            intercept = GoalVelocity - this.Velocity;
            // The steering heading is the direction of the needed velocity change (GoalVelocity
            // minus Velocity), not the intercept direction itself, so the node also corrects
            // sideways drift.
            interceptAngle = (float)Math.Atan2(intercept.Y, intercept.X);
            float angleDelta = Tools.WrapAngle(interceptAngle - this.Rotation);

            // Slowly turn towards the calculated trajectory
            if (angleDelta > 0.1f)
            {
                // Within ±0.1 rad of the heading the rotation is left alone; outside that band the
                // node turns at DroneTurnRate per second in the needed direction.
                this.Rotation += Constants.DroneTurnRate * Globals.ElapsedTime;
            }
            else if (angleDelta < -0.1f)
            {
                this.Rotation -= Constants.DroneTurnRate * Globals.ElapsedTime;
            }

            // Thrust always points along the current Rotation, so the path curves toward the goal
            // only as fast as the node can turn.
            this.Acceleration = new Vector2((float)Math.Cos(this.Rotation), (float)Math.Sin(this.Rotation));
            this.Acceleration.Normalize();
            this.Acceleration *= Constants.DroneAcceleration;

            this.Velocity += this.Acceleration * Globals.ElapsedTime;

            // Speed is capped at DroneMaxSpeed after integration; direction is kept.
            if (this.Velocity.Length() > Constants.DroneMaxSpeed)
            {
                this.Velocity.Normalize();
                this.Velocity *= Constants.DroneMaxSpeed;
            }
        }

        /// <summary>
        /// Branching step for split nodes. A node with no children is still the advancing tip and
        /// is skipped, and a node with three children is full, so branches are added only at one or
        /// two children. When an enemy is found within 200 a new child is spawned aimed at it, and
        /// this can repeat on later frames until the limit of three is reached.
        /// </summary>
        public void CheckCloseTargets()
        {
            if (Children.Count == 0)
            {
                return;
            }

            if (Children.Count >= 3)
            {
                return;
            }

            Sprite target = Globals.Game.FindClosestEnemyTarget(Position, 200.0f);

            if (target != null)
            {
                DroneNode newNode = SpawnChild();
                newNode.Target = target;
            }
        }

        public DroneNode SpawnChild()
        {
            DroneNode newNode = AddChild();

            newNode.Position = Position;
            newNode.Acceleration = this.Acceleration;
            newNode.Rotation = this.Rotation;
            newNode.Velocity = this.Velocity;
            newNode.Target = this.Target;
            newNode.HasTarget = this.HasTarget;
            // Depth increases by one per generation; see ChildID.
            newNode.ChildID = ChildID + 1;

            // Only a child that inherited no target searches, and only within 1 unit of this node;
            // a target it finds is marked Targeted.
            if (newNode.Target == null)
            {
                float searchDistance = 1.0f;
                newNode.Target = Globals.Game.FindClosestEnemyTarget(Position, searchDistance);

                // There is a target close enough to follow
                if (newNode.Target != null)
                {
                    newNode.HasTarget = true;
                    newNode.Target.Targeted = true;
                }
            }

            return newNode;
        }

        /// <summary>
        /// The order matters. Branching and steering run before base.Update, and the spawn timer
        /// runs only on a tip. When the tip's 0.25 s elapses it spawns a child that carries its
        /// current motion and target. It marks itself a split point if its ChildID is 0, 10, 20 and
        /// so on. Nodes that already have children forward Update to each child.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (CheckSplit)
            {
                CheckCloseTargets();
            }

            ChaseTarget();
            
            base.Update(gameTime);

            
            if (Children.Count == 0)
            {
                childSpawnTime += Globals.ElapsedTime;

                if (childSpawnTime >= 0.25f)
                {
                    SpawnChild();

                    if (ChildID % 10 == 0)
                    {
                        CheckSplit = true;
                    }
                    
                    // The new child has already copied this node's motion and target, so clearing
                    // them here hands the chase over to the child and leaves this node in place.
                    Acceleration = Vector2.Zero;
                    Velocity = Vector2.Zero;
                    Target = null;
                    HasTarget = false;
                }
            }
            else
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    Children[i].Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Each node draws a 4x4 dot centred on its position: yellow for an ordinary node, red for
        /// a split node with exactly one child, and green for a split node with any other child
        /// count.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, SpriteDefinition texture)
        {
            Rectangle destination = new Rectangle((int)Position.X - 2, (int)Position.Y - 2, 4, 4);

            Color color;

            if (CheckSplit)
            {
                if (Children.Count == 1)
                {
                    color = Color.Red;
                }
                else
                {
                    color = Color.Green;
                }
            }
            else
            {
                color = Color.Yellow;
            }
            
            spriteBatch.Draw(Globals.WhiteDotTexture, destination, color);

            if (Target != null && !Target.Free)
            {
                if (targetTexture == null)
                {
                    targetTexture = Globals.SpriteSheet["MissileTargetYellow"];
                }

                // Origin (8,8) centres the marker on the target; it is drawn at 1.5x scale on
                // layer depth 1.
                Vector2 origin = new Vector2(8.0f, 8.0f);

                spriteBatch.Draw(Globals.SpriteSheet.Texture,
                    Target.Position,
                    targetTexture.Bounds,
                    Color.White,
                    0.0f,
                    origin,
                    1.5f,
                    SpriteEffects.None,
                    1.0f);
            }
            
            for (int i = 0; i < Children.Count; i++)
            {
                // Children are passed null because this Draw never reads its texture argument.
                Children[i].Draw(spriteBatch, null);
            }
        }
    }
}
