/*
 * Describes a notification to show: text, description, status, optional width, up to three buttons
 * each given as a title and an action, a close title, and flags for closing and hiding controls.
 */
using System;
using System.Collections.Generic;
using ElreRo.Common.Enums;

namespace ElreRo.Common.Entities
{
    public class NotificationMsg
    {
        public string Text { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Closes on its own unless set to false.
        /// </summary>
        public bool AutoClose { get; set; } = true;

        /// <summary>
        /// Starts as an empty dictionary, so extra properties can be added without creating one.
        /// </summary>
        public Dictionary<string, string> ExtraProps { get; set; } = new Dictionary<string, string>();

        public bool HideCloseButton { get; set; }
        public int? Width { get; set; } 
        public NotificationStatus NotificationStatus { get; set; }
        public string Btn1Title { get; set; }
        public Action Btn1Action { get; set; }
        public string Btn2Title { get; set; }
        public Action Btn2Action { get; set; }

        public string Btn3Title { get; set; }
        public Action Btn3Action { get; set; }

        public string CloseTitle { get; set; }
        public bool HideTurnOffNotificationsCheckBox { get; set; }
    }
}
