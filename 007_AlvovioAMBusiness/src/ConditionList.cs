/*
 * Holds Condition business objects as an editable CSLA list, loads them through stored procedures,
 * and builds new ones from parsed XML during an import. Loading goes DataPortal_Fetch →
 * LoadCollection → Fetch, which adds one Condition per reader row while list-change events are
 * muted. Import creates a Condition for each condition element, plus a sibling Condition for each
 * extra value the element carries, and records its artifact references. It then maps every
 * condition in the list to the given test action. The conditions are saved first, then the
 * test-action maps, then the artifact maps. Helper methods turn condition type and result names
 * into byte ids and back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.Xml.Linq;
using System.Globalization;


namespace Alvovio.AM.Business
{
    /// <summary>
    /// Condition List class contains methods to work with the collection
    /// of Condition objects
    /// </summary>    
    [Serializable()]
    public class ConditionList : BusinessListBase<ConditionList, Condition>
    {
        /// <summary>
        /// Removes only the first condition whose Id matches. The break ends the loop right after
        /// the list is changed. An id that no item has leaves the list as it was.
        /// </summary>
        public void Remove(System.Guid id)
        {
            foreach (Condition condition in this)
            {
                if (condition.Id == id)
                {
                    Remove(condition);
                    break;
                }
            }
        }

        /// <summary>
        /// Linear search by Id over the active items only. Items already removed are checked by
        /// ContainsDeleted.
        /// </summary>
        public bool Contains(System.Guid id)
        {
            foreach (Condition condition in this)
                if (condition.Id == id)
                    return true;

            return false;
        }

        /// <summary>
        /// Searches only DeletedList, where CSLA keeps items removed from the list until it is
        /// saved.
        /// </summary>
        public bool ContainsDeleted(System.Guid id)
        {
            foreach (Condition condition in DeletedList)
                if (condition.Id == id)
                    return true;

            return false;
        }

        #region Construction
        /// <summary>
        /// Creates an empty root list through the data portal, which can be saved on its own.
        /// </summary>
        public static ConditionList NewConditionList()
        {
            return DataPortal.Create<ConditionList>();
        }

        /// <summary>
        /// Creates the list as a CSLA child through CreateChild, for use under a parent object,
        /// rather than as a root list.
        /// </summary>
        internal static ConditionList NewConditionList1()
        {
            return DataPortal.CreateChild<ConditionList>();
        }

        /// <summary>
        /// Loads every condition returned by RAM.GetConditionList. GetConditionListForTestActionId
        /// also ends here when it gets no id.
        /// </summary>
        public static ConditionList GetConditionList()
        {
            return DataPortal.Fetch<ConditionList>();
        }

        /// <summary>
        /// Data portal handler for the parameterless Fetch. The command runs while the connection
        /// manager is still in scope, and LoadCollection fills this list from its result.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetConditionList", connectionManager.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Wraps the reader in SafeDataReader so Condition.GetCondition can read columns through
        /// it. The using block closes the reader once every row has been added.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Mutes ListChanged while rows are added, so a bulk load raises no event for each item.
        /// The earlier setting is put back afterwards rather than forced to true, so a caller's
        /// choice is kept.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool old = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(Condition.GetCondition(dr));
            }
            RaiseListChangedEvents = old;
        }
        #endregion

        #region Update


        /// <summary>
        /// Checks for admin or power-user authorization before any connection is opened.
        /// Child_Update then runs while the connection manager is in scope; in CSLA it inserts new
        /// children, updates changed ones and deletes those in DeletedList.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
        #endregion

        #region Get Condition By Test Action ID

        /// <summary>
        /// A null or empty id returns the unfiltered list instead of an empty one. For example, ""
        /// leads to GetConditionList().
        /// </summary>
        public static ConditionList GetConditionListForTestActionId(string strTestActionId)
        {
            if (!string.IsNullOrEmpty(strTestActionId)) {
                return DataPortal.Fetch<ConditionList>(strTestActionId);
            } else {
                return GetConditionList();
            }
        }

        protected void DataPortal_Fetch(string strTestActionId)
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetConditionListForTestActionId", connectionManager.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@TestActionId", strTestActionId));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);

                }
            }
        }
        #endregion

        #region Import XCCDF Import

        /// <summary>
        /// Builds conditions from the child elements of one test action and saves them, together
        /// with their maps, at the end. Nothing is saved until every element has been processed, so
        /// an exception from parsing (for example bool.Parse or Convert.ToDecimal) stops the import
        /// before anything is written by this method.
        /// </summary>
        internal void Import(ImportParameter importData, System.Collections.Generic.IEnumerable<XElement> conditionsElts, TestAction testAction)
        {
            int _conditionIndex = 0;
            // Both map lists are filled during the loop and saved only after the conditions they
            // refer to.
            TestActionConditionMapList conditionMapList = TestActionConditionMapList.NewTestActionConditionMapList();
            ConditionArtifactMapList conditonArtifactsMapList = ConditionArtifactMapList.NewConditionArtifactMapList();

            foreach (XElement conditionElt in conditionsElts) {
                // Title and notes children are descriptive and produce no condition; their names
                // are compared without regard to case. Every other element produces one, even when
                // its name is not a known condition type.
                if (!(string.Compare("title", conditionElt.Name.LocalName, true) == 0 || string.Compare("notes", conditionElt.Name.LocalName, true) == 0) ){
                    // AddNew puts the new Condition straight into this list, so the loop at the
                    // end maps it and Save writes it.
                    Condition _condition = AddNew();
                    _condition.CreatedDate = System.DateTime.UtcNow.ToString();
                    _condition.ModifiedDate = System.DateTime.UtcNow.ToString();
                    // The type is matched by exact, case-sensitive name. An unrecognized name
                    // gives 0.
                    _condition.ConditionTypeId = GetConditionTypeId(conditionElt.Name.LocalName);
                    _condition.ResultId = GetConditionResult(importData, conditionElt);
                    // Result id 1 gives severity 1, and result id 2 gives severity 3. Any other
                    // result, including null, leaves Severity at whatever the new Condition holds.
                    if (_condition.ResultId == 1) {
                        _condition.Severity = 1; //Pass 
                    } else if (_condition.ResultId == 2) {
                        _condition.Severity = 3; //Fail
                    }
                    _condition.ParentConditionId = _condition.Id; //For main parent condition.The ParentConditionId is always equal to its Id
                    //Check test action ref
                    XElement testActionElement = importData.XMLDocumentHelper.GetElement(conditionElt, "test_action_ref");
                    // The negate attribute is read with bool.Parse, which accepts "true" or
                    // "false" in any case. A value such as "1" throws FormatException. Without a
                    // test_action_ref element, neither Negate nor TestActionRef is set here.
                    if (testActionElement != null) {
                        XAttribute negateAttribute = testActionElement.Attribute("negate");
                        if (negateAttribute != null) {
                            _condition.Negate = bool.Parse(negateAttribute.Value);
                        } else {
                            _condition.Negate = false;
                        }
                        _condition.TestActionRef = testActionElement.Value;
                    }
                    ++_conditionIndex;
                    // Artifact references are attached to the top-level condition only, not to the
                    // sibling conditions the switch below may add.
                    FillConditionArtifactMap(importData, conditionElt, _condition, conditonArtifactsMapList);

                    // Only these four types read values. Any other type is stored with just the
                    // fields set above.
                    switch (_condition.ConditionTypeId)
                    {
                        case (byte)(Conditions.when_equals):
                            ImportConditionEquals(importData, conditionElt, _condition);
                            break;
                        case (byte)(Conditions.when_range):
                            ImportConditionRange(importData, conditionElt, _condition);
                            break;
                        case (byte)(Conditions.when_pattern):
                            this.ImportConditionPattern(importData, conditionElt, _condition);
                            break;
                        case (byte)(Conditions.when_choice):
                            this.ImportConditionChoiceRef(importData, conditionElt, _condition);
                            break;
                    }
                }
            } //End of foreach

            // Loops over the whole list, so conditions that were already in it before Import are
            // mapped to testAction too. Each condition, siblings included, gets one map. For
            // example, one when_equals element with three values yields three conditions and three
            // maps.
            foreach (Condition condition in this)
            {
                TestActionConditionMap testActionConditionMap = conditionMapList.AddNew();
                testActionConditionMap.TestActionId = testAction.Id;
                testActionConditionMap.ConditionId = condition.Id;
                testActionConditionMap.CreatedDate = System.DateTime.UtcNow.ToString();
                testActionConditionMap.ModifiedDate = System.DateTime.UtcNow.ToString();
            }
            // Conditions are written before the map rows that refer to their ids.
            this.Save();
            conditionMapList.Save();
            conditonArtifactsMapList.Save();
        } //End of Import method

        /// <summary>
        /// Compares exact, case-sensitive names; for example, "When_True" returns 0. Each name maps
        /// to its Conditions enum value, and a name that matches none gives 0.
        /// </summary>
        private byte GetConditionTypeId(string Conditionname)
        {
            byte conditionTypeId = 0; //no condition type
            if (string.Compare(Conditionname, "when_true", StringComparison.CurrentCulture) == 0)
            {
                conditionTypeId = (byte)Conditions.when_true;
            }
            else if (string.Compare(Conditionname, "when_false") == 0)
            {
                conditionTypeId = (byte)Conditions.when_false;
            }
            else if (string.Compare(Conditionname, "when_unknown") == 0)
            {
                conditionTypeId = (byte)Conditions.when_unknown;
            }
            else if (string.Compare(Conditionname, "when_not_tested")== 0)
            {
                conditionTypeId = (byte)Conditions.when_not_tested;
            }
            else if (string.Compare(Conditionname, "when_not_applicable")== 0)
            {
                conditionTypeId = (byte)Conditions.when_not_applicable;
            }
            else if (string.Compare(Conditionname, "when_error") == 0)
            {
                conditionTypeId = (byte)Conditions.when_error;
            }

            else if (string.Compare(Conditionname, "when_equals")== 0)
            {
                conditionTypeId = (byte)Conditions.when_equals;
            }
            else if (string.Compare(Conditionname, "when_range") == 0)
            {
                conditionTypeId = (byte)Conditions.when_range;
            }
            else if (string.Compare(Conditionname, "when_pattern")== 0)
            {
                conditionTypeId = (byte)Conditions.when_pattern;
            }
            else if (string.Compare(Conditionname, "when_choice") == 0)
            {
                conditionTypeId = (byte)Conditions.when_choice;
            }
            return conditionTypeId;
        }

        /// <summary>
        /// Does the reverse of GetConditionTypeId. An id that matches no Conditions value returns
        /// an empty string.
        /// </summary>
        public string GetConditionTypeName(byte typeId)
        {
            string strTypeName = "";
            if ((byte)Conditions.when_true == typeId)
            {
                strTypeName = "when_true";
            }
            else if ((byte)Conditions.when_false == typeId)
            {
                strTypeName = "when_false";
            }
            else if ((byte)Conditions.when_unknown == typeId)
            {
                strTypeName = "when_unknown";
            }
            else if ((byte)Conditions.when_not_tested==typeId)
            {
                strTypeName = "when_not_tested";
            }
            else if ((byte)Conditions.when_not_applicable==typeId)
            {
                strTypeName = "when_not_applicable";
            }
            else if ((byte)Conditions.when_error == typeId)
            {
                strTypeName = "when_error";
            }

            else if ((byte)Conditions.when_equals== typeId)
            {
                strTypeName = "when_equals";
            }
            else if ((byte)Conditions.when_range== typeId)
            {
                strTypeName = "when_range";
            }
            else if ((byte)Conditions.when_pattern == typeId)
            {
                strTypeName = "when_pattern";
            }
            else if ((byte)Conditions.when_choice == typeId)
            {
                strTypeName = "when_choice";
            }
            return strTypeName;
        }

        /// <summary>
        /// Returns null when the result element is missing or its text is empty. Known text maps to
        /// its ConditionResult byte. Any other text, such as "pass" in lower case, returns 0 rather
        /// than null, because the switch is case-sensitive and leaves the starting value.
        /// </summary>
        private byte? GetConditionResult(ImportParameter importData, XElement conditionElt)
        {
            byte? conditionResultId = 0;
            XElement resultElement = importData.XMLDocumentHelper.GetElement(conditionElt, "result");
            if (resultElement == null)
                return null;
            if (string.IsNullOrEmpty(resultElement.Value))
                return null;

            switch (resultElement.Value)
            {
                case "PASS": conditionResultId = (byte)ConditionResult.PASS;
                    break;
                case "FAIL": conditionResultId = (byte)ConditionResult.FAIL;
                    break;
                case "UNKNOWN": conditionResultId = (byte)ConditionResult.UNKNOWN;
                    break;
                case "ERROR": conditionResultId = (byte)ConditionResult.ERROR;
                    break;
                case "NOT_TESTED": conditionResultId = (byte)ConditionResult.NOT_TESTED;
                    break;
                case "NOT_APPLICABLE": conditionResultId = (byte)ConditionResult.NOT_APPLICABLE;
                    break;
            }
            return conditionResultId;
        }

        /// <summary>
        /// Does the reverse of GetConditionResult. Null returns "", and a byte that matches no case
        /// also returns "", because the cast to the enum does not check the value.
        /// </summary>
        public string GetConditionResultName(byte? typeId)
        {
            string strTypeName = "";
            if (!typeId.HasValue)
                return strTypeName;
            switch ((ConditionResult)typeId)
            {
                case ConditionResult.PASS: strTypeName = "PASS";
                    break;
                case ConditionResult.FAIL: strTypeName = "FAIL";
                    break;
                    case ConditionResult.UNKNOWN: strTypeName = "UNKNOWN";
                    break;
                case ConditionResult.ERROR: strTypeName = "ERROR";
                    break;
                case ConditionResult.NOT_TESTED: strTypeName = "NOT_TESTED";
                    break;
                case ConditionResult.NOT_APPLICABLE: strTypeName = "NOT_APPLICABLE";
                    break;
            }
            return strTypeName;
        }

        /// <summary>
        /// Adds one ConditionArtifactMap for each artifact_ref under the condition's artifact_refs
        /// element, each pointing at condition c. Without an artifact_refs element, nothing is
        /// added.
        /// </summary>
        private void FillConditionArtifactMap(ImportParameter importData,XElement conditionXML, Condition c, ConditionArtifactMapList conditionArtifactMapList)
        {
            ConditionArtifactMap _map;
            XElement artifactRefsXMLEle = importData.XMLDocumentHelper.GetElement(conditionXML, "artifact_refs");
            if (artifactRefsXMLEle == null)
                return;
            System.Collections.Generic.IEnumerable<XElement> artifactRefsXMLEleList
                = importData.XMLDocumentHelper.GetElements(artifactRefsXMLEle, "artifact_ref");
            
            foreach (XElement artifactRefXMLEle in artifactRefsXMLEleList)
            {
                _map = conditionArtifactMapList.AddNew();
                _map.ConditionId = c.Id;
                // The idref attribute is read directly, so an artifact_ref without it throws
                // NullReferenceException.
                _map.ArtifactId = artifactRefXMLEle.Attribute("idref").Value;
                var query = artifactRefXMLEle.Attribute("required");
                // Required defaults to false when the attribute is absent. When present, it is
                // parsed like negate, so "1" throws FormatException.
                if (query != null)
                {
                    _map.Required = bool.Parse(query.Value);
                }
                else
                {
                    _map.Required = false;
                }
                _map.CreatedDate = System.DateTime.UtcNow.ToString();
                _map.ModifiedDate = System.DateTime.UtcNow.ToString();
            }
        } //End of FillConditionArtifactMap method

        //Benchmark Condition Equals 
        private  void ImportConditionEquals(ImportParameter importData,XElement conditionXML,   Condition condition)
        {
            // The var_ref on the condition element becomes VariableId. Each value child then gives
            // one EqualsValue. The first goes onto condition itself; every later one goes onto a
            // new sibling condition that copies the type, result, test action ref, VariableId and
            // severity, with ParentConditionId set to condition.Id.
            if (conditionXML == null)
                return;
            XAttribute query = conditionXML.Attribute("var_ref");
            if (query != null)
            {
                condition.VariableId = query.Value;
            }
            System.Collections.Generic.IEnumerable<XElement> conditionParamsXML = importData.XMLDocumentHelper.GetElements(conditionXML, "value");
            if (conditionParamsXML == null)
                return;
            // Despite its name, isFirst is true from the second iteration on; it shows that the
            // first value has already been used. For example, with values "5" and "7.25",
            // condition gets 5 and one new sibling gets 7.25.
            bool isFirst = false;
            foreach (XElement conditionParamXML in conditionParamsXML)
            {
                Condition _cond = condition;
                if (isFirst)
                {
                    _cond = this.AddNew();
                    _cond.ConditionTypeId = condition.ConditionTypeId;
                    _cond.ResultId = condition.ResultId;
                    if (!string.IsNullOrEmpty(condition.TestActionRef))
                    {
                        _cond.TestActionRef = condition.TestActionRef;
                    }
                    _cond.VariableId = condition.VariableId;
                    _cond.ParentConditionId = condition.Id;
                    _cond.Severity = condition.Severity;
                }
                // The invariant culture makes "7.25" parse as 7.25 whatever the server culture.
                // Empty or non-numeric text throws FormatException.
                _cond.EqualsValue = Convert.ToDecimal(conditionParamXML.Value, CultureInfo.InvariantCulture);
                isFirst = true;
            }
        }

        /// <summary>
        /// Each range child gives one condition. The first fills condition itself, and each later
        /// one creates a sibling with the same copying rule as ImportConditionEquals, except that
        /// VariableId is not copied.
        /// </summary>
        private void ImportConditionRange(ImportParameter importData, XElement conditionXML,Condition condition)
        {
            if (conditionXML == null)
                return;
            System.Collections.Generic.IEnumerable<XElement> conditionParamsXML = importData.XMLDocumentHelper.GetElements(conditionXML, "range"); 
            if (conditionParamsXML == null)
                return;
            bool isFirst = false;
            foreach (XElement conditionParamXML in conditionParamsXML)
            {
                Condition  _cond = condition;
                if (isFirst)
                {
                    _cond = this.AddNew();
                    _cond.ConditionTypeId = condition.ConditionTypeId;
                    _cond.ResultId = condition.ResultId;
                    if (!string.IsNullOrEmpty(condition.TestActionRef))
                    {
                        _cond.TestActionRef = condition.TestActionRef;
                    }
                    _cond.ParentConditionId = condition.Id;
                    _cond.Severity = condition.Severity;
                }
                // Min and max are each optional. When one is missing, that bound is not set for
                // the condition.
                XElement _xmlEle = importData.XMLDocumentHelper.GetElement(conditionParamXML, "min");
                if (_xmlEle != null) {      
                    this.ImportMinRange(_cond, _xmlEle);
                }

                _xmlEle = importData.XMLDocumentHelper.GetElement(conditionParamXML, "max");
                if (_xmlEle != null) {
                    this.ImportMaxRange(_cond, _xmlEle);
                }
                isFirst = true;
            }
        }

        /// <summary>
        /// Parses the bound with the invariant culture. Inclusive defaults to true when the
        /// attribute is absent. For example, &lt;min inclusive="false"&gt;10&lt;/min&gt; gives
        /// MinRangeValue 10 and MinInclusive false, and an optional var_ref sets
        /// MinRangeVariableId.
        /// </summary>
        private void ImportMinRange(Condition _condition, XElement rangeElement)
        {
            _condition.MinRangeValue = Convert.ToDecimal(rangeElement.Value, CultureInfo.InvariantCulture);

            var _xmlAttr = rangeElement.Attribute("inclusive");
            if (_xmlAttr != null)
            {
                _condition.MinInclusive = bool.Parse(_xmlAttr.Value);
            }
            else
            {
                _condition.MinInclusive = true;
            }

            _xmlAttr = rangeElement.Attribute("var_ref");
            if (_xmlAttr != null) {
                _condition.MinRangeVariableId = _xmlAttr.Value;
            }
        }

        /// <summary>
        /// Works the same way as ImportMinRange but for the upper bound: the value is parsed
        /// invariantly, inclusive defaults to true, and var_ref is optional.
        /// </summary>
        private void ImportMaxRange(Condition _condition, XElement rangeElement)
        {
            _condition.MaxRangeValue = Convert.ToDecimal(rangeElement.Value, CultureInfo.InvariantCulture);

            var _xmlAttr = rangeElement.Attribute("inclusive");
            if (_xmlAttr != null)
            {
                _condition.MaxInclusive = bool.Parse(_xmlAttr.Value);
            }
            else
            {
                _condition.MaxInclusive= true;
            }
            _xmlAttr = rangeElement.Attribute("var_ref");
            if (_xmlAttr != null)
            {
                _condition.MaxRangeVariableId = _xmlAttr.Value;
            }
        }

        /// <summary>
        /// The var_ref on the condition element sets VariableId for the top-level condition. Each
        /// pattern child's text is stored unchanged as PatternValue. A pattern's own var_ref
        /// overrides VariableId for the condition that receives it. Sibling conditions do not copy
        /// VariableId, so a sibling only gets one from its own pattern's var_ref.
        /// </summary>
        private void ImportConditionPattern(ImportParameter importData, XElement conditionXML, Condition condition)
        {
            if (conditionXML == null)
                return;

            var _xmlEleOfAttr = conditionXML.Attribute("var_ref");
            if (_xmlEleOfAttr != null) {
                condition.VariableId = _xmlEleOfAttr.Value;
            }

            System.Collections.Generic.IEnumerable<XElement> conditionPatternXMLEleList
                = importData.XMLDocumentHelper.GetElements(conditionXML, "pattern");

            if (conditionPatternXMLEleList == null)
                return;
            bool isFirst = false;
            foreach (XElement _currentItem in conditionPatternXMLEleList)
            {
                Condition _cond = condition;
                if (isFirst)
                {
                    _cond = this.AddNew();
                    _cond.ConditionTypeId = condition.ConditionTypeId;
                    _cond.ResultId = condition.ResultId;
                    if (!string.IsNullOrEmpty(condition.TestActionRef))
                    {
                        _cond.TestActionRef = condition.TestActionRef;
                    }
                    _cond.ParentConditionId = condition.Id;
                    _cond.Severity = condition.Severity;

                }
                _cond.PatternValue = _currentItem.Value;

                _xmlEleOfAttr = _currentItem.Attribute("var_ref");
                if (_xmlEleOfAttr != null) {
                    _cond.VariableId = _xmlEleOfAttr.Value;
                }
            isFirst = true;
            }
        }

        /// <summary>
        /// Each choice_ref child's text becomes a ChoiceId. The first fills condition itself, and
        /// each later one creates a sibling that copies the type, result, test action ref and
        /// severity, with condition.Id as its parent.
        /// </summary>
        private void ImportConditionChoiceRef(ImportParameter importData, XElement conditionElt, Condition condition)
        {
            if (conditionElt == null)
                return;
            System.Collections.Generic.IEnumerable<XElement> conditionXMLEleList =
                importData.XMLDocumentHelper.GetElements(conditionElt, "choice_ref");
            bool isFirst = false;
            foreach (XElement _currentItem in conditionXMLEleList)
            {
                Condition _cond = condition;
                
                    if (isFirst)
                    {
                        _cond = this.AddNew();
                        _cond.ConditionTypeId = condition.ConditionTypeId;
                        _cond.ResultId = condition.ResultId;
                        if (!string.IsNullOrEmpty(condition.TestActionRef))
                        {
                            _cond.TestActionRef = condition.TestActionRef;
                        }
                        _cond.ParentConditionId = condition.Id;
                        _cond.Severity = condition.Severity;
                    }

                    _cond.ChoiceId = _currentItem.Value;
                    isFirst = true;
                
            } //End of foreach
        }
        #endregion //End of Import XCCDF

        #region Required for Factory
        /// <summary>
        /// The constructor is protected, so instances come from the data portal factories above.
        /// New, edit and remove are switched on while events are muted, and the earlier event
        /// setting is restored afterwards.
        /// </summary>
        protected ConditionList()
        {
            //Avoiding firing property change messages
            bool flag = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;

            RaiseListChangedEvents = flag;
        }
        #endregion
    }
}
