/*
 * Handles four workflow events, starting, started, postponed and completed, by passing each one
 * straight to the matching SPWorkflowEventReceiver base method. It adds no logging, state or
 * behaviour of its own, so those events behave as if no receiver were attached.
 */
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

namespace SelviBex.WorkFlow
{
    /// <summary>
    /// This class handles events raised during workflow execution.
    /// </summary>
    
    public class WorkFlow : SPWorkflowEventReceiver
    {
       
        public override void WorkflowStarting(SPWorkflowEventProperties properties)
        {
            base.WorkflowStarting(properties);
        }

        
        public override void WorkflowStarted(SPWorkflowEventProperties properties)
        {
            base.WorkflowStarted(properties);
        }

        
        public override void WorkflowPostponed(SPWorkflowEventProperties properties)
        {
            base.WorkflowPostponed(properties);
        }

        
        public override void WorkflowCompleted(SPWorkflowEventProperties properties)
        {
            base.WorkflowCompleted(properties);
        }
    }
}
