/*
 * Splits wild ids between a blue and a red dragon. In double mode each dragon first gets one
 * random id, and every remaining id then goes to either side with even odds; otherwise the blue
 * list becomes the given list.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot81
{
    internal class DragonChaseWildIconsRandomizer
    {
        public DragonChaseWildIconsRandomizer()
        {
            BlueIcons = new List<int>();
            RedIcons = new List<int>();
        }

        public List<int> BlueIcons { get; private set; }

        public List<int> RedIcons { get; private set; }

        private readonly Random _random = new Random();

        public void Clear()
        {
            BlueIcons.Clear();
            RedIcons.Clear();
        }

        /// <summary>
        /// Double mode needs at least two ids and removes the picked ones from the caller's list.
        /// In single mode BlueIcons becomes that same list, so a later Clear also empties the
        /// caller's list.
        /// </summary>
        public void Run(List<int> icons, bool isDouble)
        {
            if (isDouble)
            {
                var blueDragonWild = icons[_random.Next(0, icons.Count)];
                BlueIcons.Add(blueDragonWild);
                icons.Remove(blueDragonWild);

                var redDragonWild = icons[_random.Next(0, icons.Count)];
                RedIcons.Add(redDragonWild);
                icons.Remove(redDragonWild);

                for (int i = 0; i < icons.Count; i++)
                {
                    if (_random.Next(0, 2) > 0)
                    {
                        RedIcons.Add(icons[i]);
                    }
                    else
                    {
                        BlueIcons.Add(icons[i]);
                    }
                }
            }
            else
            {
                BlueIcons = icons;
            }
        }
    }
}
