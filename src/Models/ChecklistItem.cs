/*
 * Describes a checklist entry whose generated Id, Content, TaskStatus and IsCompleted properties
 * raise change notifications.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.Models
{
    public partial class ChecklistItem : ObservableObject
    {
        [ObservableProperty]
        private int _id;

        [ObservableProperty]
        private string _content;

        [ObservableProperty]
        private string _taskStatus;

        [ObservableProperty]
        private bool _isCompleted;

        /// <summary>
        /// Set once to local time at construction and raises no notification when changed.
        /// </summary>
        public DateTime CreatedDate { get; set; } = DateTime.Now;
    }
}
