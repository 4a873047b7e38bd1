using System;

namespace BriveVo.VSPlugin
{
    // ProjectListItem: one project of the ExtremePlanner service, as get_projects.jsp lists it
    public class ProjectListItem
    {
        public string Name;
        /// <summary>
        /// ReadProjects matches on ID, so a project seen again is updated in place rather than
        /// added twice.
        /// </summary>
        public string ID;
        public string Description;

        public ProjectListItem(string name, string id, string description)
        {
            Name = name;
            ID = id;
            Description = description;
        }
    }
}
