/*
 * Defines the fixed list of eleven goals offered to the user, each tying a display name and
 * description to one class category by id and name. The list is a single shared mutable instance
 * created at type initialization, so any code that adds, removes or edits an entry changes it for
 * every reader.
 */
using System.Collections.Generic;
using CyleRia.Models.Views;

namespace CyleRia.Helpers
{
    public static class GoalItemsHelper
    {
        /// <summary>
        /// Order matters for the two flags: only the first entry sets IsBeginnerItem and only the
        /// last sets IsLastItem. The flags are written by hand, not derived from position, so
        /// appending a goal after Meditate leaves IsLastItem on Meditate unless it is moved.
        /// </summary>
        public static List<GoalItemModel> Items = new List<GoalItemModel>
        {
            new GoalItemModel
            {
                // This entry's CategoryId 75 and CategoryName match
                // ConstantHelper.ClassesForBeginnersStyleId, which holds the id as the string
                // "75"; changing one without the other lets the two disagree. CategoryId is an int
                // here while that pair uses a string, so comparing them needs a conversion.
                Name = "Learn the Basics",
                Description = "Classes for absolute beginners or those with little expereince",
                CategoryId = 75,
                CategoryName = "Beginner Yoga",
                IsBeginnerItem = true
            },
            new GoalItemModel
            {
                Name = "Be Challenged",
                Description = "Advanced yoga classes that will challenge seasoned yogis",
                CategoryId = 118,
                CategoryName = "Yoga to Make You Sweat"
            },
            new GoalItemModel
            {
                Name = "Get Toned",
                Description = "Yoga classes specifically designed to increase muscle tone",
                CategoryId = 83,
                CategoryName = "Strengthen & Tone"
            },
            new GoalItemModel
            {
                Name = "Lose Weight",
                Description = "Lose weight and build strength - ideal for people looking to lose 1-20 lbs",
                CategoryId = 47,
                CategoryName = "Yoga for Weight Loss"
            },
            new GoalItemModel
            {
                Name = "Wake Up",
                Description = "Set yourself up for success and start your day right with yoga",
                CategoryId = 119,
                CategoryName = "Yoga for Waking Up"
            },
            new GoalItemModel
            {
                Name = "Wind Down",
                Description = "Calm your mind, relax your body, and unwind from your day",
                CategoryId = 120,
                CategoryName = "Yoga for Winding Down"
            },
            new GoalItemModel
            {
                Name = "Become more Flexible",
                Description = "Not flexible enough for yoga? These classes will get you there",
                CategoryId = 177,
                CategoryName = "Yoga for Flexibilty"
            },
            new GoalItemModel
            {
                Name = "Relieve Back Pain",
                Description = "Yoga designed specifically for those with back tightness and/or pain",
                CategoryId = 23,
                CategoryName = "Yoga for Back Pain"
            },
            new GoalItemModel
            {
                Name = "Strengthen Core",
                Description = "A strong core is the foundation of fitness + a healthy body",
                CategoryId = 6,
                CategoryName = "Abs / Core Strengthening"
            },
            new GoalItemModel
            {
                Name = "Improve Balance",
                Description = "Improve your balance and focus with these balance-centric classes",
                CategoryId = 137,
                CategoryName = "Balancing"
            },
            new GoalItemModel
            {
                Name = "Meditate",
                Description = "Learn to let go of your racing thoughts and calm the mind",
                CategoryId = 15,
                CategoryName = "Meditation",
                IsLastItem = true
            },
        };
    }
}
