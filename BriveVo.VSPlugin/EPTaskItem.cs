using System;

namespace BriveVo.VSPlugin
{
    // EPTaskItem: one task of the ExtremePlanner service, as get_tasks.jsp lists it
    public class EPTaskItem
    {
        /// <summary>
        /// Each field holds the raw element text and stays null if the element was absent. ID is
        /// the key in TasksControl's _Tasks.
        /// </summary>
        public string ID;
        public string StoryID;
        public string Story;
        public string Name;
        public string Description;
        public string Assigned;
        public string Status;
        public string Estimate;
        public string Completed;
    }
}
