/*
 * Serializable data contract describing one asset in a tree: ChildList holds nested AssetInfo
 * entries, Owner the owning user, and the questionnaire fields record which sections are assigned
 * and whether the whole questionnaire is.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Alvovio.AM.Business
{
    [Serializable]
    [DataContract]
    public class AssetInfo
    {
        [DataMember]
        public Guid ID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string SubType { get; set; }
        [DataMember]
        public AssetType Type { get; set; }
        [DataMember]
        public Alvovio.AM.Business.UserInfo Owner { get;set;}
        /// <summary>
        /// Each child is itself an AssetInfo, so the structure can nest to any depth; it may be
        /// null, since nothing here initializes it.
        /// </summary>
        [DataMember]
        public List<AssetInfo> ChildList {get;set;}
        [DataMember]
        public Byte IsSelected { get; set; }// If Any Child row would be selected IsSelect would be true,-1-> No Child Selected, 0-> All child selected,1->Some Child selected,
        [DataMember]
        public bool SendInvite { get; set; }
        [DataMember]
        public List<QuestionnaireSectionInfo> QuestionnaireSectionInfoList { get; set; }
        [DataMember]
        public bool IsEntireQuestionnaireAssigned { get; set; }
        [DataMember]
        public String PathHierarchy { get; set; }
        [DataMember]
        public int ReadState { get; set; }
    }
}
