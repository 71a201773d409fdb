using System;
using Welririx.Core;

namespace Welririx.Billing
{
	public partial class CreatePenaltyRunTaskManagerApplet
	{
		/// <summary>
		/// Opens the condition page: a given condition, else the saved one in p_sConfig, else a
		/// new one with its initial values.
		/// </summary>
		public Result InitViewEx(object p_Key, string p_Id, string p_sConfig, int taskKey, PenaltyTaskCondition p_Condition)
		{
			Result returnResult = Result.Success;
			if (p_Condition != null)
			{
				m_PenaltyRunConfig = p_Condition;
				SaveStateValue(m_SVPENALTYRUNTASKCONDITION, m_PenaltyRunConfig);
			}
			else if (p_sConfig != null && p_sConfig.Length > 0)
			{
				TaskConfig = p_sConfig;
			}
			else
			{
				m_PenaltyRunConfig = new PenaltyTaskCondition();
				returnResult += SetPenaltyTaskConditionInitialValues();
			}
			if (returnResult.IsSuccess)
			{
				returnResult += SetViewPage(PageUrl);
			}
			return returnResult;
		}
	}
}
