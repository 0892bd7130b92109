/*
 * Child applet that opens a modal page for assigning a set of reviews, given by key, to an
 * employee, a department or both at once. InitView stores the key list and opens the window.
 * SaveStateSettings and RetrieveStateSettings carry the list across requests. SetDefaultValues
 * puts a blank Review component into CompList under the "Review" ID, and
 * GetMainBusObjPageCollection links the page to that ID, so the page's fields edit that template.
 * OnAssignToSave loads each listed review and copies the template's assignee, department or both
 * according to two checkboxes. Cancel, and a save that assigned something, clear CompList and
 * close the view.
 */
using System;
using System.Collections;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.CodeEnforcement
{

    public class CaseReviewAssignToApplet : ChildVisualApplet
    {
        private const string m_CaseReview = "Review";
        /// <summary>
        /// Session key under which the ArrayList of selected review keys is kept between requests.
        /// </summary>
        private const string m_SelectedReviews = "SelectedReviews";

        /// <summary>
        /// Holds the review keys passed to InitView; each element is later cast to int in
        /// OnAssignToSave.
        /// </summary>
        private ArrayList m_ReviewArrayList;

        public CaseReviewAssignToApplet()
            : base()
        {
        }

        #region Applet Specific Properties

        /// <summary>
        /// This is the aspx file associated with this applet
        /// </summary>
        protected override string PageUrl
        {
            get { return base.PagePath + "/CaseReviewAssignTo.aspx"; }
        }
        #endregion

        #region Session Functions/Properties

        /// <summary>
        /// Returns previously saved data
        /// </summary>
        protected override Result RetrieveStateSettings()
        {
            Result res = base.RetrieveStateSettings();
            m_ReviewArrayList = (ArrayList)GetStateValue(m_SelectedReviews);
            return res;
        }

        /// <summary>
        /// Saves current data before processFlow() is returned.
        /// </summary>
        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
            SaveStateValue(m_SelectedReviews, m_ReviewArrayList);
        }

        /// <summary>
        /// Clean up the session values
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue(m_SelectedReviews);
        }
        #endregion

        #region Child Applet specific methods

        /// <summary>
        /// This is a built-in hook to set a value for fields when this applet is first loaded.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;

            try
            {
                res = base.SetDefaultValues();
                // Clearing first drops components left from an earlier use, so the page binds to a
                // fresh template review.
                if (CompList != null)
                {
                    CompList.Clear();
                }
                
                IReview review = (IReview)ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.Review", null, CurrentUser);
                if (review != null)
                {
                    CompList.Add(review, m_CaseReview);
                }
            }
            catch (Exception e)
            {
                base.OpenErrorBox(e);
            }

            return res;
        }

        /// <summary>
        /// Links a component to a aspx page that uses that component.
        /// </summary>
        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            BusObjColl = new BusObjPageCollection();
            // Ties CaseReviewAssignTo.aspx to the component stored in CompList under the "Review"
            // ID, which SetDefaultValues adds.
            BusObjColl.Add(new BusObjPageItem("CaseReviewAssignTo.aspx", "Welririx.CDR.CodeEnforcement.Case", m_CaseReview));

            return Result.Success;
        }

        /// <summary>
        /// Call this method to open a CaseReviewAssignTo.aspx page and load all 
        /// the necessary values into the component list.
        /// </summary>
        public override Result InitView(object objKeys)
        {
            Result res = Result.Success;
            // A null key list opens nothing and returns Success.
            if (objKeys != null)
            {
                try
                {
                    // A non-ArrayList argument makes this cast throw. The catch shows the error
                    // box, and res is still returned as Success.
                    m_ReviewArrayList = (ArrayList)objKeys;
                    if (res.IsSuccess)
                    {
                        res = OpenModalWindow(PageUrl, 575, 465, "Assign Reviews");
                    }
                    else
                    {
                        throw new Exception(res.Description);
                    }
                }
                catch (Exception e)
                {
                    base.OpenErrorBox(e);
                }
            }

            return res;
        }

        /// <summary>
        /// Called from CaseReviewAssignTo.aspx
        /// </summary>
        public void OnAssignToCancel()
        {
            CompList.Clear();
            CloseView();
        }


        /// <summary>
        /// Called from CaseReviewAssignTo.aspx
        /// </summary>
        public Result OnAssignToSave()
        {
            Result res = Result.Success;
            // templateReview carries the values entered on the page. review is a single component
            // reloaded for each selected key in turn.
            IReview templateReview = (IReview)CompList.GetByID(m_CaseReview);
            IReview review = (IReview)NewComponent("Welririx.CDR.CodeEnforcement.Review");
            bool bSaved = false;

            if (ValidatePageControls())
            {
                if (templateReview != null && review != null)
                {
                    // Example: with keys 12 and 15 and only the employee checkbox checked, each
                    // review is loaded and given templateReview.AssignedTo. bSaved becomes true,
                    // so the message shows and the view closes.
                    foreach (object reviewObj in m_ReviewArrayList)
                    {   
                        // After any failure, res stays failed, and the rest of the keys are
                        // skipped without the loop stopping.
                        if (res.IsSuccess && review != null)
                        {   
                            //copy in the review key                                                       
                            review.ReviewKey = (int)reviewObj;
                            res += review.LoadByKey();                            
                            if (res.IsSuccess)
                            {
                                if ((bool)GetControlValue("cbAssignToEmp"))
                                {
                                    // The assignment result replaces res rather than adding to it,
                                    // so the department step below runs only if this call
                                    // succeeded.
                                    res = review.AssignReview(templateReview.AssignedTo);
                                    bSaved = true;
                                }

                                if (res.IsSuccess && (bool)GetControlValue("cbAssignToDepartment"))
                                {
                                    res = review.AssignDepartment(templateReview.Department);
                                    bSaved = true;
                                }
                            }

                        }
                    }

                    if (res.IsSuccess)
                    {
                        // With neither checkbox checked, bSaved stays false, so no message appears
                        // and the view stays open even though res is Success.
                        if (bSaved)
                        {
                            OpenMessageBox("Reviews assigned successfully");
                            CompList.Clear();
                            CloseView();
                        }
                    }
                }
            }
            // On failure, the returned res carries the error and the view stays open for
            // correction.
            return res;
        }

        #endregion
    }
}
