/*
 * Wraps the item_action routes of a remote service as static async methods. Reads build a route
 * from their arguments with string.Format and call HttpClientService.Get. Lookups over a set of
 * ids instead send the ids in a QueryGuidsParameter body through HttpClientService.Patch. The
 * favourite, comment and rating writers each fill a Model.item_action with a fixed one-letter
 * atype and the local DateTime.Now, then pass it to the private Save, so all three share the
 * item_action/Save route. Detail views and deletes post to routes of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class item_action
    {
        /// <summary>
        /// Route segments come in the order personid, itemid, atype, detailno, with each Guid in
        /// its default hyphenated form; atype "F" and detailno 0, matching the record SaveFavourite
        /// builds, give item_action/get/{personid}/{itemid}/F/0.
        /// </summary>
        public static async Task<Model.item_action> Get(Guid personid, Guid itemid, string atype, int detailno)
        {
            return await HttpClientService.Get<Model.item_action>(string.Format("item_action/get/{0}/{1}/{2}/{3}",
                personid, itemid, atype, detailno));
        }

        public static async Task<IEnumerable<Model.item_action>> GetFavourite(Guid personid)
        {
            return await HttpClientService.Get<IEnumerable<Model.item_action>>(string.Format("item_action/GetFavourite/{0}", personid));
        }

        public static async Task<item_action_comment> GetComment(Guid itemid, int skip, int take)
        {
            // skip and take are placed in the route after itemid, so skip 20 and take 10 give
            // item_action/GetComment/{itemid}/20/10.
            return await HttpClientService.Get<item_action_comment>(string.Format("item_action/GetComment/{0}/{1}/{2}", itemid, skip, take));
        }

        public static async Task<item_action_rating> GetRating(Guid itemid)
        {
            return await HttpClientService.Get<item_action_rating>(string.Format("item_action/GetRating/{0}", itemid));
        }

        public static async Task<IEnumerable<item_rating>> GetRating(IEnumerable<Guid> itemIds)
        {
            // The ids travel in the request body rather than the route, so the route stays
            // item_action/GetRating however many items are asked for; a null itemIds makes ToArray
            // throw ArgumentNullException before any request is made.
            return await HttpClientService.Patch<IEnumerable<item_rating>>("item_action/GetRating", 
                    new QueryGuidsParameter { ids = itemIds.ToArray() });
        }

        public static async Task<IEnumerable<item_action_rating_person>> GetRatingByPersonId(Guid itemid, IEnumerable<Guid> personIds)
        {
            // A null personIds returns an empty array without contacting the service, while an
            // empty but non-null sequence is still sent as a zero-length ids array.
            if (personIds == null) return Array.Empty<item_action_rating_person>();
            return await HttpClientService.Patch<IEnumerable<item_action_rating_person>>(string.Format("item_action/GetRatingByPersonId/{0}", itemid), 
                    new QueryGuidsParameter { ids = personIds.ToArray() });
        }

        public static async Task<int> GetCommentLineNo(Guid personid, Guid itemid)
        {
            return await HttpClientService.Get<int>(string.Format("item_action/GetCommentLineNo/{0}/{1}", personid, itemid));
        }

        public static async Task<IEnumerable<Model.item_detail_view_count>> GetDetailViewCount(IEnumerable<Guid> itemIds)
        {
            // Same body-carried id list as the batched GetRating, so a null itemIds throws from
            // ToArray before anything is sent.
            return await HttpClientService.Patch<IEnumerable<Model.item_detail_view_count>>("item_action/GetDetailViewCount", 
                    new QueryGuidsParameter { ids = itemIds.ToArray() });
        }

        public static async Task<int> SaveFavourite(Guid personid, Guid itemid)
        {
            // The record carries count 1, a null comment and detailno 0, so only person and item
            // vary between favourites.
            Model.item_action param = new Model.item_action
            {
                personid = personid, 
                itemid = itemid,
                atype = "F", 
                detailno = 0, 
                atime = DateTime.Now, 
                comment = null,
                count = 1
            };

            return await Save(param);
        }

        public static async Task<int> SaveComment(Guid personid, Guid itemid, int detailno, string comment)
        {
            // Unlike the other writers, the caller's detailno is kept, and count is not assigned,
            // so it keeps whatever default Model.item_action gives it.
            Model.item_action param = new Model.item_action
            {
                personid = personid, 
                itemid = itemid,
                atype = "C", 
                detailno = detailno, 
                atime = DateTime.Now, 
                comment = comment,
            };

            return await Save(param);
        }

        public static async Task<int> SaveRating(Guid personid, Guid itemid, int rating)
        {
            // The rating value is carried in count rather than a field of its own; for example,
            // SaveRating(p, i, 4) posts atype "R" with count 4 and detailno 0.
            Model.item_action param = new Model.item_action
            {
                personid = personid, 
                itemid = itemid,
                atype = "R", 
                detailno = 0, 
                atime = DateTime.Now, 
                comment = null,
                count = rating
            };

            return await Save(param);
        }

        public static async Task<int> SaveDetailView(Guid personid, Guid itemid)
        {
            // Only person, item, atype "D" and the time are set, so detailno and comment keep
            // their defaults; the record goes to item_action/SaveDetailViewCount rather than
            // through Save.
            Model.item_action param = new Model.item_action
            {
                personid = personid, 
                itemid = itemid,
                atype = "D", 
                atime = DateTime.Now, 
            };

            return await HttpClientService.Post<int>("item_action/SaveDetailViewCount", param);
        }

        /// <summary>
        /// Shared by the favourite, comment and rating writers; because it is private, callers
        /// reach item_action/Save only through those three.
        /// </summary>
        private static async Task<int> Save(Model.item_action param)
        {
            return await HttpClientService.Post<int>("item_action/Save", param);
        }

        /// <summary>
        /// Takes a whole record as the caller built it, unlike the Save methods, which assemble one
        /// from ids.
        /// </summary>
        public static async Task<int> Delete(Model.item_action param)
        {
            return await HttpClientService.Post<int>("item_action/Delete", param);
        }
    }
}
