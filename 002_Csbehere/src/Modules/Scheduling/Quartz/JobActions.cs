/*
 * Scans the loaded assemblies for WPF UserControl types that carry a JobMetadataAttribute. Each
 * match becomes a JobAction pairing the attribute's job type and display name with the control
 * type used as its editor view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using MilaLio.Scheduling;

namespace Csbehere.Modules.Scheduling.Quartz
{
    public static class JobActions
    {
        private static IEnumerable<JobAction> _actions;
        /// <summary>
        /// Built lazily on first read and then cached, so assemblies loaded later are never
        /// scanned. There is no locking, so concurrent first reads may each run the scan.
        /// </summary>
        public static IEnumerable<JobAction> Actions => _actions ?? (_actions = FindJobControlsInAssemblies());

        
        private static IEnumerable<JobAction> FindJobControlsInAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a=>a.GetTypes())
                .Where(t => typeof(UserControl).IsAssignableFrom(t))
                .Select(t => (control: t, metadata: t.GetCustomAttributes<JobMetadataAttribute>().SingleOrDefault()))
                .Where(p=>p.metadata != null)
                .Select(p=> new JobAction()
                                        {
                                            JobType = p.metadata.JobType,
                                            Name = p.metadata.DisplayName,
                                            ViewType = p.control
                                        })
                .ToList();
        }

        
    }
}
