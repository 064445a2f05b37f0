/*
 * A set of ball indices. One member can be moved at a set velocity on each update, and a helper
 * picks the lowest member.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class StickyBallGroup
    {
        private List<int> members = new List<int>();
        /// <summary>
        /// A position within members, not a ball index; -1 means no ball is moved.
        /// </summary>
        private int leadBallIndex = -1;

        public int groupIndex { get; set; }
        public bool fallingAway { get; set; } = false;
        public List<int> Members { get { return members; } }

        public void OnUpdate(float elapsed, StickyBallManager manager)
        {
            if (leadBallIndex != -1)
            {
                var ball = manager.GetBallAtIndex(Members[leadBallIndex]);
                if (ball != null)
                {
                    ball.Position += direction * elapsed * speed;
                }
            }
        }

        Vector3 direction;
        float speed;
        public void SetVelocity(int ballIndex, Vector3 _direction, float _speed)
        {
            // IndexOf gives -1 when the ball is not a member, which leaves no ball moving.
            leadBallIndex = members.IndexOf(ballIndex);
            direction = _direction;
            speed = _speed;
        }

        public int FindLowestMember(StickyBallManager manager)
        {
            // Balls at or above y 9999 are never chosen. Ties at the lowest height are collected
            // and one is picked at random: heights 2, 1, 1 give a random pick between the two at
            // 1. Returns a ball index, or -1 for an empty group.
            var lowestY = 9999f;
            var options = new List<int>();
            foreach (var item in members)
            {
                var ball = manager.GetBallAtIndex(item);
                if (ball.Position.y < lowestY)
                {
                    options.Clear();
                    options.Add(item);
                    lowestY = ball.Position.y;
                }
                else if (ball.Position.y == lowestY)
                {
                    options.Add(item);
                }
            }

            if (options.Count > 0)
            {
                var randomInd = UnityEngine.Random.Range(0, options.Count);
                return options[randomInd];
            }

            return -1;
        }
    }
}
