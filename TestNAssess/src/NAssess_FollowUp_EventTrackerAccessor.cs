namespace TestNAssess
{
    using NAssess.FollowUp;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    
    
    /// <summary>
    ///NAssess_FollowUp_EventTrackerAccessor 的验证类型。 
    ///</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TestTools.UnitTestGeneration", "1.0.0.0"), System.Diagnostics.DebuggerStepThroughAttribute()]
    internal class NAssess_FollowUp_EventTrackerAccessor : BaseAccessor
    {
        
        protected static PrivateType m_privateType = new PrivateType(typeof(EventTracker));
        
        /// <summary>
        ///NAssess_FollowUp_EventTrackerAccessor 构造函数
        ///</summary>
        internal NAssess_FollowUp_EventTrackerAccessor(EventTracker target) : 
                base(target, m_privateType) {
        }
        
        #region 字段
                
        /// <summary>
        ///获取或设置 id 字段
        ///</summary>
        internal int id
        {
            get
            {
                int ret = ((int)(m_privateObject.GetField("id")));
                return ret;
            }
            set
            {
                m_privateObject.SetField("id", value);
            }
        }
        
        /// <summary>
        ///获取或设置 evaluationTracker 字段
        ///</summary>
        internal EvaluationTracker evaluationTracker
        {
            get
            {
                EvaluationTracker ret = ((EvaluationTracker)(m_privateObject.GetField("evaluationTracker")));
                return ret;
            }
            set
            {
                m_privateObject.SetField("evaluationTracker", value);
            }
        }
        
        /// <summary>
        ///获取或设置 studyEvent 字段
        ///</summary>
        internal StudyEvent studyEvent
        {
            get
            {
                StudyEvent ret = ((StudyEvent)(m_privateObject.GetField("studyEvent")));
                return ret;
            }
            set
            {
                m_privateObject.SetField("studyEvent", value);
            }
        }
        
        /// <summary>
        ///获取或设置 invitesSent 字段
        ///</summary>
        internal int invitesSent
        {
            get
            {
                int ret = ((int)(m_privateObject.GetField("invitesSent")));
                return ret;
            }
            set
            {
                m_privateObject.SetField("invitesSent", value);
            }
        }
        
        /// <summary>
        ///获取或设置 lastInviteSentDate 字段
        ///</summary>
        internal System.Nullable<System.DateTime> lastInviteSentDate
        {
            get
            {
                System.Nullable<System.DateTime> ret = ((System.Nullable<System.DateTime>)(m_privateObject.GetField("lastInviteSentDate")));
                return ret;
            }
            set
            {
                m_privateObject.SetField("lastInviteSentDate", value);
            }
        }
        
        /// <summary>
        ///获取或设置 respondedDate 字段
        ///</summary>
        internal System.Nullable<System.DateTime> respondedDate
        {
            get
            {
                System.Nullable<System.DateTime> ret = ((System.Nullable<System.DateTime>)(m_privateObject.GetField("respondedDate")));
                return ret;
            }
            set
            {
                m_privateObject.SetField("respondedDate", value);
            }
        }
        
        /// <summary>
        ///获取或设置 inNextDrawingPool 字段
        ///</summary>
        internal bool inNextDrawingPool
        {
            get
            {
                bool ret = ((bool)(m_privateObject.GetField("inNextDrawingPool")));
                return ret;
            }
            set
            {
                m_privateObject.SetField("inNextDrawingPool", value);
            }
        }
        
        /// <summary>
        ///获取或设置 incentivesSet 字段
        ///</summary>
        internal Iesi.Collections.ISet incentivesSet
        {
            get
            {
                Iesi.Collections.ISet ret = ((Iesi.Collections.ISet)(m_privateObject.GetField("incentivesSet")));
                return ret;
            }
            set
            {
                m_privateObject.SetField("incentivesSet", value);
            }
        }
        
        /// <summary>
        ///获取或设置 eventEvaluation 字段
        ///</summary>
        internal NAssess.Evaluating.Evaluation eventEvaluation
        {
            get
            {
                NAssess.Evaluating.Evaluation ret = ((NAssess.Evaluating.Evaluation)(m_privateObject.GetField("eventEvaluation")));
                return ret;
            }
            set
            {
                m_privateObject.SetField("eventEvaluation", value);
            }
        }
        #endregion
        
        #region 属性
        /// <summary>
        ///获取或设置 IncentivesSet 属性
        ///</summary>
        internal Iesi.Collections.ISet IncentivesSet
        {
            get
            {
                Iesi.Collections.ISet ret = ((Iesi.Collections.ISet)(m_privateObject.GetProperty("IncentivesSet")));
                return ret;
            }
            set
            {
                m_privateObject.SetProperty("IncentivesSet", value);
            }
        }
        
        /// <summary>
        ///获取 PreviousEvent 属性
        ///</summary>
        internal EventTracker PreviousEvent
        {
            get
            {
                EventTracker ret = ((EventTracker)(m_privateObject.GetProperty("PreviousEvent")));
                return ret;
            }
        }
        #endregion
        
        #region 方法
                
        /// <summary>
        ///EventTracker 构造函数
        ///</summary>
        internal static EventTracker CreatePrivate()
        {
            object[] args = new object[0];
            PrivateObject ret = new PrivateObject(typeof(EventTracker), new System.Type[0], args);
            return ((EventTracker)(ret.Target));
        }
        
        internal void EventEvaluation_Completed(object sender, System.EventArgs e)
        {
            object[] args = new object[] {
                    sender,
                    e};
            m_privateObject.Invoke("EventEvaluation_Completed", new System.Type[] {
                        typeof(object),
                        typeof(System.EventArgs)}, ((object[])(args)));
        }
        #endregion
    }
}
