using System;

using Welririx.Core;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// review detail log applet, loads a review detail with its log entries and opens the log window
	/// </summary>
    public class CaseReviewDetailLogApplet : ChildVisualApplet
	{
		#region Constants
		private const string m_REVIEWDETAIL = "ReviewDetail";
        private const string m_REVIEWDETAILLOG = "ReviewDetailLog";

		#endregion

        #region Monikers

        //Review Detail Log Collection
        private const string ReviewDetailLogCollectionMoniker = "Welririx.CDR.CodeEnforcement.ReviewDetailLogCollection";

        //Review Detail
        private const string ReviewDetailMoniker = "Welririx.CDR.CodeEnforcement.ReviewDetail";

        #endregion

        /// <summary>
		/// Called back by the CompList when the Applet is fully created and
		/// it is ready to set its components to their default values.
		/// </summary>

        protected override Result SetDefaultValues()
		{
			Result result = Result.Success;
			try
			{
                result = base.SetDefaultValues();                
			}
			catch (Exception e)
			{
				OpenErrorBox(e);
			}
			return result;
		}

		public override Result InitView(object oKey)
		{   
			Result result=Result.Success;
			try
			{
				 
				// A null key throws here, and the catch shows it in the error box.
				string key=oKey.ToString();

                IReviewDetail detail = (IReviewDetail)NewComponent(ReviewDetailMoniker);
                IReviewDetailLogCollection detailLogCollection = (IReviewDetailLogCollection)NewComponent(ReviewDetailLogCollectionMoniker);

                if (detail != null && detailLogCollection != null)
				{
					// the Id value must be valid unique identifier unique within the application

                    CompList.Add(detail, m_REVIEWDETAIL);
                    CompList.Add(detailLogCollection, m_REVIEWDETAILLOG);

					// retrieve the given Id from the GUI
                    if (key.Length > 0)
					{

                        // A non-numeric key makes int.Parse throw before anything loads; the
                        // exception goes to the error box.
                        detail.ReviewDetailKey = int.Parse(key);                        
                        detailLogCollection.ReviewDetail = int.Parse(key);

                        result = detail.LoadByKey();

                        if (result.IsSuccess)
                        {                            
                            // Log entries are loaded only after the detail loads, so a missing
                            // detail does not show orphan logs.
                            result = detailLogCollection.Load();
                        }
                    }

                    OpenWindow(PagePath + "/CaseReviewDetailLog.aspx",673,536);                    
                }
            }
			catch(Exception e)
			{
                OpenErrorBox(e);
			}
			return result;
		}


		
	}
}
