/*
 * Integration tests for the customer-service mail, gift card, marketing, task and
 * exceptional-order business classes, run against a database through DatabaseFixture helpers. Each
 * test builds its own rows, mostly through the business classes and a few raw SQL inserts, then
 * reads them back through the same classes' queries. Pickup redirects outgoing mail into a fresh
 * folder, and Mails parses the .eml files found there into recipient and decoded-subject pairs, so
 * the mail-sending paths are checked by what lands on disk. NewOrder and NewTask create the orders
 * and tasks that the task and exceptional-order tests start from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Selnotec.Common;
using Selnotec.ERP.BLL.CS;
using Selnotec.ERP.BLL.Mail;
using Selnotec.ERP.BLL.Marketing;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.CS;
using Selnotec.ERP.Model.Mail;
using Selnotec.ERP.Model.Order;
using Selnotec.Services;
using Selnotec.Services.Marketing.DTO;
using Xunit;
using static Selnotec.ERP.Tests.DatabaseFixture;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// Tests in the "db" collection run one after another under xUnit. So the MailPickupDirectory
    /// setting that one test writes is not replaced by another test while the first is still
    /// reading its mails.
    /// </summary>
    [Collection("db")]
    public class CSMailTests
    {
        /// <summary>
        /// Counter added to order form codes. It is static, so it keeps counting across every test
        /// in the class, and two orders made in the same second get different codes.
        /// </summary>
        private static int mOrderSeq;

        private static List<string> Column(DataTable dt, string column)
        {
            // Reads one column of every row as strings, in table order, so assertions can compare
            // against plain arrays. A DBNull cell becomes an empty string through
            // Convert.ToString.
            return dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToList();
        }

        /// <summary>
        /// 邮件投递到新的临时目录, 如页面改配置一样
        /// </summary>
        private static string Pickup()
        {
            string dir = Path.Combine(Path.GetTempPath(), Unique("erp_mail_"));
            // The folder must exist before any mail is dropped into it.
            Directory.CreateDirectory(dir);
            // Points the mail sender at this folder through the MailPickupDirectory config entry.
            // Callers then pass the returned path to Mails to read back what was sent.
            new BLL.Config("MailPickupDirectory", dir).Edit();
            return dir;
        }

        /// <summary>
        /// 目录里的邮件(无先后): 收件人 -> 解码后的主题
        /// </summary>
        private static List<KeyValuePair<string, string>> Mails(string dir)
        {
            List<KeyValuePair<string, string>> mails = new List<KeyValuePair<string, string>>();
            // Only .eml files are read. The order of the files is not relied on, which is why
            // callers use Contains or sort before comparing.
            foreach (string file in Directory.GetFiles(dir, "*.eml"))
            {
                // Headers end at the first blank line. A CRLF followed by a space is a folded
                // header continuation, so it is joined back into one line before the line-anchored
                // regexes run.
                string head = File.ReadAllText(file).Split("\r\n\r\n")[0].Replace("\r\n ", " ");
                // With Multiline, ^ and $ match at each header line. A missing header yields an
                // empty string, because an unmatched group's Value is empty.
                string to = Regex.Match(head, "^To: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
                string subject = Regex.Match(head, "^Subject: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
                // Every =?utf-8?B?...?= encoded word in the subject is base64-decoded, and the
                // bytes of all of them are concatenated before a single UTF-8 decode. This way a
                // multibyte character split across two encoded words still comes out whole.
                string decoded = Encoding.UTF8.GetString(Regex.Matches(subject, @"=\?utf-8\?B\?([^?]*)\?=", RegexOptions.IgnoreCase)
                    .SelectMany(m => Convert.FromBase64String(m.Groups[1].Value)).ToArray());
                // A subject with no encoded word, such as a plain ASCII one, decodes to an empty
                // string and is therefore kept as written.
                mails.Add(new KeyValuePair<string, string>(to, decoded == "" ? subject : decoded));
            }
            return mails;
        }

        private static long NewOrder()
        {
            // Builds a 15-digit form code: the 12-digit yyMMddHHmmss timestamp times 1000, plus
            // the counter modulo 1000. The ++ applies before %, so the third call in a second
            // gives timestamp*1000+3, and the 1000th call wraps to +0. The result stays far below
            // long's range.
            long formCode = long.Parse(DateTime.Now.ToString("yyMMddHHmmss")) * 1000 + ++mOrderSeq % 1000;
            // Inserts the order row directly with fixed buyer fields and status 1. The complaint
            // and exceptional-order tests later read Addressee and TaskStatus from this row by its
            // FormCode.
            DatabaseFixture.Scalar("insert into OrderForm(FormCode, UserID, Addressee, Address, Phone, Status, TotalPrice) values('" + formCode + "', 1001, '买家', '北京朝阳', '13800000000', 1, 199)");
            return formCode;
        }

        private static CSWork NewTask(string title, string creator = "E001")
        {
            // Fixed fields that later assertions lean on: Problem is checked in the CSV export,
            // and Level 1 shows as one star and as the starting level in the upgrade log text.
            CSWork task = new CSWork { Title = title, Title1 = "副标题", CategoryID = "", Problem = "发错颜色", Level = 1, ToDept = "CS01", Creator = creator,
                UserName = "buyer", TrueName = "买家", Phone = "13800000000", EMail = "buyer@qq.com", SalesType = 1, Sex = 0, ContactWay = 2 };
            // Create fills the task's ID, which every later call uses to find the task.
            task.Create();
            return task;
        }

        // ---------- 邮件 ----------

        [Fact]
        public void ReceivedMailIsStoredOnceAndRead()
        {
            MailReceiveBLL bll = new MailReceiveBLL();
            string to = Unique("box") + "@selnotec.com", msgId = Unique("<msg") + ">";
            // AddMailReceive returns 1 for a newly stored mail. The second call with the same
            // MessageID returns 0, so a message fetched twice is stored once.
            Assert.Equal(1, bll.AddMailReceive(0, to, "buyer@qq.com", "退货咨询", "2026-03-01 10:00", "衣服太大", "0", "E001", msgId));
            Assert.Equal(0, bll.AddMailReceive(0, to, "buyer@qq.com", "退货咨询", "2026-03-01 10:00", "衣服太大", "0", "E001", msgId));
            Assert.Contains(msgId, Column(bll.GetMessageID(), "MessageID"));

            // PagingInfo is passed in and filled by the query: afterwards Records holds the total
            // match count. That count is 1 because the duplicate was not stored.
            PagingInfo page = new PagingInfo { PageSize = 10, PageNo = 1 };
            DataSet ds = bll.GetMailReceive(to, page);
            Assert.Equal(1, page.Records);
            int mailId = (int)ds.Tables[0].Rows[0]["MailID"];
            MailReceive mail = bll.GetMailReceiveModel(mailId);
            Assert.Equal("退货咨询", mail.Subject);
            // The send date string is parsed into a DateTime, and the body is read through its own
            // call.
            Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), mail.SendDate);
            Assert.Equal("衣服太大", bll.GetBodyText(mailId));
            // An unknown id gives null rather than an exception.
            Assert.Null(bll.GetMailReceiveModel(-1));
        }

        [Fact]
        public void ManualMailGetsItsIdAndAttachments()
        {
            MailReceiveBLL bll = new MailReceiveBLL();
            MailReceiveAttachBLL attach = new MailReceiveAttachBLL();
            // AddMailReceive1 returns the new MailID rather than a count, and takes a null
            // MessageID for a mail entered by hand.
            int mailId = bll.AddMailReceive1(0, Unique("box"), "a@b.com", "手工", "2026-03-02", "正文", "0", "E001", null);
            // The insert returns the attachment's file id as a string. DeleteMailAttachmentList
            // takes that id as an int.
            string fileId = attach.AddMailReceiveAttachmentInsert(0, mailId, "x1.jpg", "照片.jpg", "/att/2026", ".jpg", "E001");
            attach.AddMailReceiveAttachmentInsert(0, mailId, "x2.txt", "说明.txt", "/att/2026", ".txt", "E001");
            // FileName holds the display name passed fourth, not the stored name, and the list is
            // expected in insertion order.
            Assert.Equal(new[] { "照片.jpg", "说明.txt" }, Column(attach.GetMailAttachmentList(mailId.ToString()), "FileName"));
            attach.DeleteMailAttachmentList(int.Parse(fileId));
            Assert.Equal(new[] { "说明.txt" }, Column(attach.GetMailAttachmentList(mailId.ToString()), "FileName"));
        }

        [Fact]
        public void MailIsAllocatedSentBackDeletedRestoredAndLogged()
        {
            MailReceiveBLL bll = new MailReceiveBLL();
            string to = Unique("box"), person = Unique("P");
            int mailId = bll.AddMailReceive1(0, to, "a@b.com", "催单", "2026-03-03", "快点", "0", "E001", null);
            PagingInfo page = new PagingInfo { PageSize = 10, PageNo = 1 };

            // Allocation sets the mail to status 1 and puts it in the assignee's list.
            // BackMailReceive takes it out again.
            bll.AllocateMailReceive(mailId, "E001", "张客服", person, "新人");
            Assert.Equal(1, bll.GetMailAllocateList(person, page).Tables[0].Rows.Count);
            Assert.Equal(1, bll.GetMailReceiveModel(mailId).MailStatus);
            bll.BackMailReceive(mailId, "E001", "张客服");
            Assert.Empty(bll.GetMailAllocateList(person, page).Tables[0].Rows);

            // Deleting is a soft delete: the mail leaves the inbox list and appears in the delete
            // list until it is restored.
            bll.DeleteMailReceive(mailId, "E001", "张客服");
            Assert.Equal(0, bll.GetMailReceive(to, page).Tables[0].Rows.Count);
            Assert.Equal(1, bll.GetMailDeleteList(to, page).Tables[0].Rows.Count);
            bll.RestoreMailReceive(mailId, "E001", "张客服");
            Assert.Equal(1, bll.GetMailReceive(to, page).Tables[0].Rows.Count);

            // Each of the four operations writes one log entry, in call order. The allocation
            // entry embeds the display name passed last to AllocateMailReceive.
            Assert.Equal(new[] { "分配给新人", "撤回分配", "作废", "恢复" }, Column(new MailLogBLL().GetMailLog(mailId).Tables[0], "Action"));

            // ForeverDeleteMailReceive removes the mail row, yet its log remains and gains one
            // final entry.
            bll.ForeverDeleteMailReceive(mailId, "E001", "张客服");
            Assert.Null(bll.GetMailReceiveModel(mailId));
            Assert.Equal("彻底删除", Column(new MailLogBLL().GetMailLog(mailId).Tables[0], "Action").Last());
        }

        [Fact]
        public void MailSearchFiltersAndPages()
        {
            MailReceiveBLL bll = new MailReceiveBLL();
            string to = Unique("box"), subject = Unique("查询");
            // Three mails dated the 1st to the 3rd are added through AddMailReceive1, plus one
            // dated the 2nd through AddMailReceive with a message id.
            for (int i = 0; i < 3; i++)
            {
                bll.AddMailReceive1(0, to, "x" + i + "@b.com", subject, "2026-04-0" + (i + 1), "", "0", "E001", null);
            }
            bll.AddMailReceive(0, to, "y@b.com", subject, "2026-04-02", "", "0", "E001", Unique("m"));

            PagingInfo page = new PagingInfo { PageSize = 2, PageNo = 2 };
            // Records counts every match across pages, while the table holds only the requested
            // page. With three matches and page size 2, page 2 has one row and Pages is 2.
            DataTable dt = bll.MailReceiveSearch(to, "", "", subject, "2026-04-01", "2026-04-03", "", 1, page);
            Assert.Equal(3, page.Records);
            Assert.Equal(2, page.Pages);
            Assert.Single(dt.Rows);
            // A sender fragment with these flags finds only the mail that was added with a message
            // id.
            Assert.Single(bll.MailReceiveSearch(to, "y@", "0", "", "", "", "", 0, new PagingInfo { PageSize = 10, PageNo = 1 }).Rows);
            Assert.Empty(bll.MailReceiveSearch(to, "", "1", "", "", "", "", 1, new PagingInfo { PageSize = 10, PageNo = 1 }).Rows);
            Assert.Equal(new[] { "未处理", "已分配", "已回复" }, Column(bll.GetMailStatus(), "CodeName"));
        }

        [Fact]
        public void MailStatisticsCountAllocationsAndReplies()
        {
            MailReceiveBLL bll = new MailReceiveBLL();
            string from = Unique("stat") + "@b.com", p1 = Unique("A"), p2 = Unique("B");
            // All three mails share one sender address, so the statistics can be narrowed to this
            // test's rows by that address.
            int m1 = bll.AddMailReceive1(0, "box", from, "s", "2026-05-01", "", "0", "E001", null);
            int m2 = bll.AddMailReceive1(0, "box", from, "s", "2026-05-01", "", "0", "E001", null);
            int m3 = bll.AddMailReceive1(0, "box", from, "s", "2026-05-01", "", "0", "E001", null);
            // p1 gets two mails and p2 gets one. Only m1 is answered, by an AddMailSend call
            // naming p1.
            bll.AllocateMailReceive(m1, "E001", "张客服", p1, "甲");
            bll.AllocateMailReceive(m2, "E001", "张客服", p1, "甲");
            bll.AllocateMailReceive(m3, "E001", "张客服", p2, "乙");
            new MailSendBLL().AddMailSend(m1, "cs@selnotec.com", "客服", from, "Re: s", "已处理", "1", 0, 0, p1, null, null);

            DateTime begin = DateTime.Now.AddDays(-1), end = DateTime.Now.AddDays(1);
            // The single row for p1 counts its two allocated mails and one reply. Both counts come
            // back as long values.
            DataRow row = bll.MailStatByTime(begin, end, p1, "", from).Rows.Cast<DataRow>().Single();
            Assert.Equal(2L, row["MailCount"]);
            Assert.Equal(1L, row["ReplyCount"]);
            // The detail query with both people returns one row per allocated mail: 2 for p1 plus
            // 1 for p2.
            Assert.Equal(3, bll.MailStatDetailByTime(begin, end, p1, p2, from).Rows.Count);
            // MailDeliverCount returns the count as a string. A window that starts after the
            // allocations finds none.
            Assert.Equal("1", bll.MailDeliverCount(begin, end, p2));
            Assert.Equal("0", bll.MailDeliverCount(end, end.AddDays(1), p2));
            // The department and employee lookups are expected to return two CS departments and
            // two employees in CS01 from the test database.
            Assert.Equal(new[] { "CS01", "CS02" }, Column(bll.GetMailDept(), "DeptNo"));
            Assert.Equal(new[] { "E001", "E002" }, Column(bll.GetMailEmployee("CS01"), "EmployeeNo"));
        }

        [Fact]
        public void SentMailIsListedWithItsTaskDeletedAndRestored()
        {
            MailReceiveBLL receive = new MailReceiveBLL();
            MailSendBLL send = new MailSendBLL();
            string from = Unique("cs") + "@selnotec.com";
            int mailId = receive.AddMailReceive1(0, "box", "buyer@qq.com", "尺码问题", "2026-05-02", "换大一号", "0", "E001", null);
            // AddOrderTask creates a task with one product suggestion and returns the task id,
            // which the reply then links to.
            int taskId = send.AddOrderTask(0, "", "尺码问题", 0, "换大一号", 1, "CS01", "E001", "1", "buyer", "买家", "北京", "010-1", "", "", "", "1", "0", "buyer@qq.com", 2,
                new List<CsWorkProductSuggest> { new CsWorkProductSuggest { ProductCode = "P100", ProductName = "T恤", Size = "XL" } });
            // Sending a reply with that task id links the received mail, the reply and the task,
            // and moves the received mail to status 2.
            send.AddMailSend(mailId, from, "客服", "buyer@qq.com", "Re: 尺码问题", "已为您换货", "1", 0, taskId, "E002", "boss@selnotec.com", "抄送");

            Assert.Equal(taskId, send.GetTaskID(mailId));
            // GetTaskID gives 0, not an exception, for a mail with no reply.
            Assert.Equal(0, send.GetTaskID(-1));
            Assert.Equal(2, receive.GetMailReceiveModel(mailId).MailStatus);
            DataRow reply = send.GetMailReplyInfo(mailId).Rows.Cast<DataRow>().Single();
            int sendId = (int)reply["MailSendID"];
            Assert.Equal("已为您换货", send.GetBodyText(sendId));
            // GetMailID returns the received mail id as a string.
            Assert.Equal(mailId.ToString(), send.GetMailID(sendId));
            Assert.Equal("P100", Column(new CSWork().GetProductSuggestByTaskIds(taskId.ToString()), "ProductCode").Single());

            PagingInfo page = new PagingInfo { PageSize = 10, PageNo = 1 };
            Assert.Single(send.GetMailSend(from, page).Tables[0].Rows);
            // Searching by recipient fragment, status, subject fragment and sender E002 finds the
            // reply. The next search, with another employee range, finds nothing.
            Assert.Single(send.MailSendSearch(from, "buyer", "0", "尺码", "", "", "E002", "", page).Rows);
            Assert.Empty(send.MailSendSearch(from, "", "", "", "", "", "E001", "E003", page).Rows);
            // Delete, restore and permanent delete of the reply are logged against the received
            // mail's id. That is why GetMailLog(mailId) lists exactly these three entries.
            send.DeleteMailSend(sendId, "E002", "李客服");
            Assert.Empty(send.GetMailSend(from, page).Tables[0].Rows);
            Assert.Single(send.GetMailSendDeleteList(from, page).Tables[0].Rows);
            send.RestoreMailSendReceive(sendId, "E002", "李客服");
            Assert.Single(send.GetMailSend(from, page).Tables[0].Rows);
            send.ForeverDeleteMailSend(sendId, "E002", "李客服");
            // After the permanent delete, no reply row remains for the mail.
            Assert.Empty(send.GetMailReplyInfo(mailId).Rows);
            Assert.Equal(new[] { "作废", "恢复", "彻底删除" }, Column(new MailLogBLL().GetMailLog(mailId).Tables[0], "Action"));
            // Sent mails use their own two-entry status lookup, separate from the three
            // received-mail statuses.
            Assert.Equal(new[] { "已发送", "发送失败" }, Column(send.GetMailStatus(), "CodeName"));
        }

        [Fact]
        public void MailSettingIsAddedAndListed()
        {
            MailSettingBLL bll = new MailSettingBLL();
            string user = Unique("u");
            // The mail count is passed as a string and read back from an int column.
            bll.AddMailSetting("pop.selnotec.com", "smtp.selnotec.com", user, "pw", "cs@selnotec.com", "客服", "50");
            // Single with a predicate picks this test's row from among any other stored settings.
            DataRow row = bll.GetMailSetting().Rows.Cast<DataRow>().Single(r => (string)r["UserCode"] == user);
            Assert.Equal(50, row["MailCount"]);
            Assert.Equal("smtp.selnotec.com", row["SmtpServer"]);
        }

        [Fact]
        public void TemplateTypesFormATreeAndKeepTheirChildren()
        {
            MailTemplateTypeBLL bll = new MailTemplateTypeBLL();
            string name = Unique("类");
            MailTemplateType parent = new MailTemplateType { CategoryName = name, Desp = "根", ParentID = 0 };
            // Add returns the new id and also writes it into the passed object's CategoryID.
            int parentId = bll.Add(parent);
            Assert.Equal(parentId, parent.CategoryID);
            // The child starts as a root, is moved under the parent, and is then renamed so that a
            // Search by the parent's name also matches it.
            int childId = bll.Add(new MailTemplateType { CategoryName = name + "子", ParentID = 0 });
            bll.UpdateParentID(childId, parentId);
            bll.Rename(childId, name + "退货");
            DataRow child = bll.ListAll().Rows.Cast<DataRow>().Single(r => (int)r["CategoryID"] == childId);
            Assert.Equal(parentId, child["ParentID"]);
            Assert.Equal(new[] { name, name + "退货" }, Column(bll.Search(name), "CategoryName"));

            // Delete returns 0 while the type still has a child and 1 once the child is gone, so
            // children must be removed first.
            Assert.Equal(0, bll.Delete(parentId));
            Assert.Equal(1, bll.Delete(childId));
            Assert.Equal(1, bll.Delete(parentId));
            Assert.Empty(bll.Search(name).Rows);
        }

        [Fact]
        public void TemplatesAreAddedUpdatedSearchedAndDeleted()
        {
            MailTemplateBLL bll = new MailTemplateBLL();
            int cate = new MailTemplateTypeBLL().Add(new MailTemplateType { CategoryName = Unique("模板类") });
            string name = Unique("模板");
            // One template goes into the new category and one gets category 0.
            bll.MailTemplateAdd(name, "您好, 订单已发货", cate);
            bll.MailTemplateAdd(name + "无类", "您好", 0);
            DataRow row = bll.GetMailTemplate1(cate).Tables[0].Rows.Cast<DataRow>().Single();
            int id = (int)row["TemplateID"];
            Assert.Equal(name, row["TemplateName"]);
            // Both templates share the name prefix, so the full list holds two rows starting with
            // it.
            Assert.Equal(2, bll.GetMailTemplate().Tables[0].Rows.Cast<DataRow>().Count(r => ((string)r["TemplateName"]).StartsWith(name)));

            // Updating with category 0 takes the template out of its category. The column then
            // reads DBNull, so 0 is stored as "no category".
            bll.MailTemplateUpdate(id, name, "您好, 退款已到账 " + name, 0);
            Assert.Empty(bll.GetMailTemplate1(cate).Tables[0].Rows);
            Assert.Equal(DBNull.Value, bll.SearchMailTemplate(id).Tables[0].Rows[0]["CategoryID"]);
            // A content search matches the updated text alone. A search by the prefix matches both
            // templates by name.
            Assert.Single(bll.SearchMailTemplateByNameOrContent("退款已到账 " + name).Tables[0].Rows);
            Assert.Equal(2, bll.SearchMailTemplateByNameOrContent(name).Tables[0].Rows.Count);
            bll.MailTemplateDelete(id);
            Assert.Empty(bll.SearchMailTemplate(id).Tables[0].Rows);
        }

        [Fact]
        public void GiftCardBatchCreatesItsCardsAndIsUpdatedAndDeleted()
        {
            GiftCardBatchBLL bll = new GiftCardBatchBLL();
            string code = Unique("GC");
            // CheckCardBatchIDExist is false before the batch is added and true after.
            Assert.False(bll.CheckCardBatchIDExist(code));
            // The card count 3 creates three cards with the batch. Each card id is the batch code
            // plus a six-digit sequence starting at 000001, and GetGiftCardIdByBatchId joins them
            // with commas.
            int batchId = bll.AddGiftCardBatch(0, code, 100m, "电子卡", 3, "2026-01-01", "2026-12-31", 5m, "1", "1", "0", "0", "1", 1, "CS01", "1", "张三", "备注", "E001", "年会礼品");
            Assert.True(bll.CheckCardBatchIDExist(code));
            Assert.Equal(code + "000001," + code + "000002," + code + "000003", bll.GetGiftCardIdByBatchId(batchId.ToString()));
            // The last argument of AddGiftCardBatch is the memo, which can be read back per card.
            Assert.Equal("年会礼品", bll.GetGiftCardMemo(code + "000002"));

            // Updating also replaces the memo on the existing cards; the card sum, the start date
            // and the department change too.
            bll.UpdateGiftCardBatch(batchId, code, 200m, "实体卡", 3, "2026-02-01", "2026-12-31", 5m, "2", "1", "0", "0", "1", 2, "CS02", "0", "李四", "改", "新说明");
            GiftCardBatch batch = bll.GetGiftCardBatchModel(batchId);
            Assert.Equal(200m, batch.CardSum);
            Assert.Equal(new DateTime(2026, 2, 1), batch.BeginTime);
            Assert.Equal("新说明", bll.GetGiftCardMemo(code + "000001"));
            // SearchGiftCardBatch filters by code and department, so the old department CS01 no
            // longer matches.
            Assert.Single(bll.SearchGiftCardBatch(code, "CS02").Rows);
            Assert.Empty(bll.SearchGiftCardBatch(code, "CS01").Rows);

            bll.DeleteGiftCardBatch(batchId);
            // After the batch is deleted it reads as null, and its cards' memo reads as an empty
            // string.
            Assert.Null(bll.GetGiftCardBatchModel(batchId));
            Assert.Equal("", bll.GetGiftCardMemo(code + "000001"));
        }

        [Fact]
        public void ImportedGiftCardBatchIsMarked()
        {
            GiftCardBatchBLL bll = new GiftCardBatchBLL();
            string code = Unique("IM");
            // Imported batches carry the IsImport flag. The user type argument 3 comes back as the
            // string "3", and card count 2 gives two comma-separated ids.
            int batchId = bll.ImportGiftCardBatch(0, code, 50m, 2, "2026-01-01", "2026-06-30", 0m, 3, "1", "0", "0", "0", "CS01", "王五", "导入", "E001");
            GiftCardBatch batch = bll.GetGiftCardBatchModel(batchId);
            Assert.True(batch.IsImport);
            Assert.Equal("3", batch.UserType);
            Assert.Equal(2, bll.GetGiftCardIdByBatchId(batchId.ToString()).Split(',').Length);
        }

        // ---------- 营销 ----------

        [Fact]
        public void MediaListsAndTheirUrls()
        {
            XMedia media = new XMedia();
            // GetAll returns the TaoBaoB2C media id in its AutoID column.
            Assert.Contains(XMedia.TaoBaoB2C, media.GetAll().Rows.Cast<DataRow>().Select(r => (int)r["AutoID"]));
            // The test database is expected to hold one media that is still valid and one that has
            // expired, and SelectUnExpire keeps only the first.
            List<string> unexpired = Column(media.SelectUnExpire().Tables[0], "MediaName");
            Assert.Contains("淘宝集市店", unexpired);
            Assert.DoesNotContain("百度推广", unexpired);

            // UpdateXMediaURL is called twice, and the test checks that the first URL row for
            // TaoBaoB2C still holds the expected value afterwards.
            media.UpdateXMediaURL();
            media.UpdateXMediaURL();
            Assert.Equal("http://www.selnotec.com/?source=taobaob2c", media.GetXMediaURL(XMedia.TaoBaoB2C.ToString()).Tables[0].Rows[0]["URL"]);
            // A media id with no URL row returns an empty table.
            Assert.Empty(media.GetXMediaURL("90").Tables[0].Rows);
            // UpdateURL sets the URL and Title for one media. The overload without arguments
            // returns the URL rows of all media.
            media.UpdateURL(XMedia.TaoBaoPersonal.ToString(), "http://x.taobao.com", "淘宝", "集市店");
            DataRow row = media.GetXMediaURL().Tables[0].Rows.Cast<DataRow>().Single(r => (int)r["AutoID"] == XMedia.TaoBaoPersonal);
            Assert.Equal("http://x.taobao.com", row["URL"]);
            Assert.Equal("集市店", row["Title"]);
        }

        [Fact]
        public void CampaignsAndRulesAreReadByIdAndByOrder()
        {
            Campaign campaign = new Campaign();
            // Campaigns 1 and 2 are expected in the test database. Campaign 2 has no start time,
            // which reads as DateTime.MinValue.
            CampaignDTO first = campaign.GetById(1);
            Assert.Equal("新年活动", first.Name);
            Assert.Equal("客服部", first.DepartmentName);
            Assert.Equal(DateTime.MinValue, campaign.GetById(2).StartTime);
            // An unknown id gives null, not an exception.
            Assert.Null(campaign.GetById(-1));
            Assert.True(campaign.GetAll().Count >= 2);

            long orderId = DateTime.Now.Ticks;
            decimal amount, balance, before;
            // The balance before the order is read first, so the later balance can be checked as
            // that value minus the 30 spent.
            campaign.GetById(2, out amount, out before);
            campaign.CreateOrderCampaign(new OrderCampaignDTO { OrderId = orderId, CampaignId = "2", Amount = 30m, CreateBy = "E003" });
            // GetByOrderId returns the campaign and, through out parameters, the campaign amount
            // (500) and the balance after the 30 was charged.
            Assert.Equal("积分兑换", campaign.GetByOrderId(orderId, out amount, out balance).Name);
            Assert.Equal(500m, amount);
            Assert.Equal(before - 30m, balance);
            // With no campaign for the order, null comes back and the amount out parameter is set
            // to 0.
            Assert.Null(campaign.GetByOrderId(-1, out amount, out balance));
            Assert.Equal(0m, amount);

            CampaignRole role = new CampaignRole();
            // The rule is found through the order just linked to campaign 2: payment by points,
            // fixed products, 200 points to join, and no returns. Campaign 1's rule allows
            // returns.
            CampaignRoleDTO rule = role.GetByOrderId(orderId.ToString());
            Assert.Equal("2", rule.CampaignId);
            Assert.Equal("Points", rule.PaymentStyle);
            Assert.Equal("Fixed", rule.ProductEditStyle);
            Assert.Equal(200, rule.PointsJoinNeeded);
            Assert.False(rule.CanReturn);
            Assert.True(role.GetByCampaignId("1").CanReturn);
            Assert.Null(role.GetByCampaignId("-1"));
        }

        // ---------- 工单类别与分工 ----------

        [Fact]
        public void TaskCategoriesFormATree()
        {
            CSWorkCategory bll = new CSWorkCategory();
            string name = Unique("类别");
            CSWorkCategoryInfo root = new CSWorkCategoryInfo { CategoryName = name, Description = "根", ParentID = 0 };
            // As with template types, Add returns the id and also stores it on the passed object.
            int rootId = bll.Add(root);
            Assert.Equal(rootId, root.CategoryID);
            int childId = bll.Add(new CSWorkCategoryInfo { CategoryName = "物流", ParentID = 0 });
            bll.UpdateParentID(childId, rootId);
            bll.Rename(childId, name + "物流");
            bll.UpdateDescription(childId, "物流问题");
            // Description and template text are stored per category and read back through their
            // own getters.
            bll.UpdateTemplate(childId, "订单号: ");
            Assert.Equal("物流问题", bll.GetDesp(childId));
            Assert.Equal("订单号: ", bll.GetTemplate(childId));
            // Search by the root name matches both categories, because the child's new name starts
            // with it.
            Assert.Equal(2, bll.Search(name).Rows.Count);
            Assert.Equal(rootId, bll.ListAll().Rows.Cast<DataRow>().Single(r => (int)r["CategoryID"] == childId)["ParentID"]);
            // SearchTree gives each node a depth counted from 1 at the root and a FullName joining
            // the names on its path with "/". The child therefore has depth 2.
            DataRow node = bll.SearchTree().Rows.Cast<DataRow>().Single(r => (int)r["CategoryID"] == childId);
            Assert.Equal(2, node["Depth"]);
            Assert.Equal(name + "/" + name + "物流", node["FullName"]);

            // Same rule as for template types: the root can be deleted only after its child.
            Assert.Equal(0, bll.Delete(rootId));
            Assert.Equal(1, bll.Delete(childId));
            Assert.Equal(1, bll.Delete(rootId));
        }

        [Fact]
        public void DeptManagersAreListedAndChanged()
        {
            CSWorkManager bll = new CSWorkManager();
            Assert.Contains("CS01", Column(bll.ListAll(), "DeptNo"));
            // Editing the CS02 manager twice checks that the second edit replaces the first. The
            // list also shows the manager's name for E002.
            bll.EditDeptManager("CS02", "E002");
            Assert.Equal("E002", bll.GetDeptManager("CS02"));
            Assert.Equal("李客服", bll.ListAll().Rows.Cast<DataRow>().Single(r => (string)r["DeptNo"] == "CS02")["ManagerName"]);
            bll.EditDeptManager("CS02", "E003");
            Assert.Equal("E003", bll.GetDeptManager("CS02"));
        }

        // ---------- 邮件服务 ----------

        [Fact]
        public void MailServiceDropsMailsInThePickupDirectory()
        {
            string dir = Pickup();
            IMail mail = ServiceLocator.GetService<IMail>();
            // Recipients separated by semicolons end up comma-separated in a single To header.
            mail.SendSystemMail("系统通知", "正文", "a@selnotec.com;b@selnotec.com");
            // An unreachable SMTP host is given, yet this mail is expected in the pickup folder
            // too. The configured folder is used whatever host is passed.
            mail.SendMail("smtp.nowhere.invalid", "user", "pw", "bug@selnotec.com", "erp-bug@selnotec.com", "Confirm Order Snapshot Error", "堆栈");
            List<KeyValuePair<string, string>> mails = Mails(dir);
            Assert.Equal(2, mails.Count);
            Assert.Contains(new KeyValuePair<string, string>("a@selnotec.com, b@selnotec.com", "系统通知"), mails);
            Assert.Contains(new KeyValuePair<string, string>("bug@selnotec.com", "Confirm Order Snapshot Error"), mails);
            // The file containing the bug address is found by its content and must show the sender
            // passed as the fifth argument.
            Assert.Contains("From: erp-bug@selnotec.com", File.ReadAllText(Directory.GetFiles(dir).Single(f => File.ReadAllText(f).Contains("bug@selnotec.com"))));
        }

        // ---------- 工单 ----------

        [Fact]
        public void TaskIsCreatedEditedAndReadBack()
        {
            // The category is created inline and its id stored as a string. One product suggestion
            // with a remark goes with the task.
            CSWork task = new CSWork { Title = Unique("工单"), CategoryID = new CSWorkCategory().Add(new CSWorkCategoryInfo { CategoryName = Unique("退换") }).ToString(),
                Problem = "尺码不对", Level = 2, ToDept = "CS01", Creator = "E001", Sex = 1, SalesType = 0, OffTime = new DateTime(2026, 12, 31),
                ProductSuggests = new List<CsWorkProductSuggest> { new CsWorkProductSuggest { ProductCode = "P1", ProductName = "衬衫", Size = "L", Remark = "偏小" } } };
            task.Create();
            // ID is a string, and after Create it holds a positive number.
            Assert.True(long.Parse(task.ID) > 0);

            task.Title = task.Title + "改";
            // Edit takes the editing employee and returns true for an existing task.
            Assert.True(task.Edit("E002"));
            // A fresh object with only ID set is filled by GetModel, including the joined names
            // for creator, department and status.
            CSWork read = new CSWork { ID = task.ID };
            read.GetModel();
            Assert.Equal(task.Title, read.Title);
            Assert.Equal("张客服", read.CreatorName);
            Assert.Equal("客服部", read.ToDeptName);
            Assert.Equal("新建", read.StatusName);
            Assert.Equal((byte)1, read.Sex);
            Assert.Equal(new DateTime(2026, 12, 31), read.OffTime);
            Assert.Equal("偏小", read.ProductSuggests.Single().Remark);
            // Create and Edit each add one log entry.
            Assert.Equal(new[] { "创建工单", "编辑工单" }, read.GetLog().Select(l => l.Action));

            // GetModel on a numeric id that matches no task clears ID to empty instead of
            // throwing. A non-numeric id throws an Exception with the message shown below.
            CSWork missing = new CSWork { ID = "999999999" };
            missing.GetModel();
            Assert.Equal("", missing.ID);
            Assert.False(new CSWork { ID = "999999999" }.Edit("E001"));
            Assert.Equal("the value of ID is invalid", Assert.Throws<Exception>(() => new CSWork { ID = "abc" }.GetModel()).Message);
        }

        [Fact]
        public void SettingTheExecutorDistributesTheTaskAndMailsTheExecutor()
        {
            string dir = Pickup();
            CSWork task = NewTask(Unique("分配"));
            // The five-argument SetExecutor sets the department and the executor, and moves the
            // status to "1". It also sends one mail to the executor whose subject is the
            // allocation prefix, the task id and the title.
            Assert.True(task.SetExecutor(task.ID, "E002", "CS01", "E001", "请尽快处理"));
            Assert.Equal("1", new CSWork().GetStatus(task.ID));
            Assert.Equal("E002", task.CurrentExecutor);
            Assert.Equal("li@selnotec.com", task.GetExecutorMail(task.ID));
            // GetDistributorMail returns the address of E001, the employee who assigned the task
            // here.
            Assert.Equal("zhang@selnotec.com", task.GetDistributorMail(task.ID));
            KeyValuePair<string, string> mail = Mails(dir).Single();
            Assert.Equal("li@selnotec.com", mail.Key);
            Assert.Equal("[工单]分配：" + task.ID + " " + task.Title, mail.Value);
            Assert.Equal("分配给李客服", task.GetLog().Last().Action);

            // 四参数形式: 留在工单当前的部门; 执行者无邮箱时不发邮件
            Assert.True(new CSWork().SetExecutor(task.ID, "E004", "E001", "换人"));
            // GetModel refreshes this object, because the four-argument call was made on another
            // instance.
            task.GetModel();
            Assert.Equal("CS01", task.ToDept);
            Assert.Equal("E004", task.CurrentExecutor);
            // The count stays at the one mail from the first assignment.
            Assert.Single(Mails(dir));
            // An unknown task id returns false.
            Assert.False(task.SetExecutor("999999999", "E002", "CS01", "E001", ""));
        }

        [Fact]
        public void TransferFollowsTheStatusRulesAndMails()
        {
            string dir = Pickup();
            CSWork task = NewTask(Unique("流转"));
            string id = task.ID;
            // A new task cannot go to status 2 or 3 before it has an executor.
            Assert.False(task.Transfer(id, "2", "E001", ""));
            Assert.False(task.Transfer(id, "3", "E001", ""));
            // SetExecutorNotLog assigns without an allocation log entry. The mail count below
            // shows it also sends no mail.
            Assert.True(task.SetExecutorNotLog(id, "E002", "CS01", "E001", ""));
            Assert.DoesNotContain(task.GetLog(), l => l.Action.StartsWith("分配"));
            // Transfer refuses to move the task to status 1.
            Assert.False(task.Transfer(id, "1", "E001", ""));
            // Steps 2, 3 and 4 are accepted in order. The status 3 mail goes to the distributor
            // and the status 4 mail goes to the executor.
            Assert.True(task.Transfer(id, "2", "E002", "开始处理"));
            Assert.True(task.Transfer(id, "3", "E002", "已退款"));
            Assert.True(task.Transfer(id, "4", "E001", ""));
            Assert.Equal("4", task.GetStatus(id));
            // Skip(1) drops the creation entry, leaving one entry per accepted transfer.
            Assert.Equal(new[] { "转到\"执行中\"状态", "转到\"已处理\"状态", "转到\"已解决\"状态" }, task.GetLog().Skip(1).Select(l => l.Action));

            List<KeyValuePair<string, string>> mails = Mails(dir);
            Assert.Equal(3, mails.Count);
            Assert.Contains(new KeyValuePair<string, string>("zhang@selnotec.com", "[工单]已处理：" + id + " " + task.Title), mails);
            Assert.Contains(new KeyValuePair<string, string>("li@selnotec.com", "[工单]已解决：" + id + " " + task.Title), mails);
            Assert.Equal(new[] { "新建", "已分配", "执行中", "已处理", "已解决" }, Column(task.GetStatusTable(), "CodeName"));
        }

        [Fact]
        public void TaskIsReopenedResolvedAndSetBack()
        {
            string dir = Pickup();
            CSWork task = NewTask(Unique("置回"));
            long id = long.Parse(task.ID);
            task.SetExecutor(task.ID, "E002", "CS01", "E001", "");
            // SetBack with true returns the task to status 0 with no executor and mails the
            // distributor.
            task.SetBack(id, "E002", "不归我管", true);
            task.GetModel();
            Assert.Equal("0", task.Status);
            Assert.Equal("", task.CurrentExecutor);
            Assert.Contains(new KeyValuePair<string, string>("zhang@selnotec.com", "[工单]置回：" + task.ID + " " + task.Title), Mails(dir));

            task.SetExecutor(task.ID, "E002", "CS01", "E001", "");
            task.Transfer(task.ID, "3", "E002", "");
            // SetBack1 from status 3 returns the task to status 1. BackCount, read through
            // ExceptionalOrderTask, is 2 after the two set-backs.
            task.SetBack1(id, "E001", "没处理完", false);
            Assert.Equal("1", task.GetStatus(task.ID));
            Assert.Equal(2, new ExceptionalOrderTask().GetModel(id).BackCount);

            // ResolveDirectly jumps straight to status 4. Reopen goes back to 1 and mails the
            // executor.
            task.ResolveDirectly(task.ID, "E001");
            Assert.Equal("4", task.GetStatus(task.ID));
            task.Reopen(task.ID, "E001", "客户又来电");
            Assert.Equal("1", task.GetStatus(task.ID));
            Assert.Contains(new KeyValuePair<string, string>("li@selnotec.com", "[工单]重开：" + task.ID + " " + task.Title), Mails(dir));
            // The filter removes allocation, transfer and creation entries, leaving the four
            // entries written by these calls, in order.
            Assert.Equal(new[] { "置回", "置回执行者", "直接转到\"已解决\"状态", "继续跟踪" }, task.GetLog().Select(l => l.Action).Where(a => !a.StartsWith("分配") && !a.StartsWith("转到") && a != "创建工单"));
        }

        [Fact]
        public void RaisingTheLevelLogsAndHandsTheTaskOver()
        {
            string dir = Pickup();
            CSWork task = NewTask(Unique("升级"));
            // IncLevel raises level 1 to 3 and hands the task to E003 in CS02 with a new deadline.
            // Its log text names both levels and the new handler.
            Assert.True(task.IncLevel(long.Parse(task.ID), 3, "E003", "王维权", "CS02", new DateTime(2026, 12, 20), "E001", "客户投诉"));
            CSWork read = new CSWork { ID = task.ID };
            read.GetModel();
            Assert.Equal(3, read.Level);
            Assert.Equal("CS02", read.ToDept);
            Assert.Equal(new DateTime(2026, 12, 20), read.OffTime);
            Assert.Equal("该投诉级别由“一般”升为“严重”，升级给“王维权”处理", read.GetLog().Last().Action);
            // Two mails go to the new handler, an allocation and an upgrade. Sorting both sides
            // ordinally removes any dependence on the order of the files.
            Assert.Equal(new[] { "[工单]分配：" + task.ID + " " + task.Title, "[工单]升级：" + task.ID + " " + task.Title }.OrderBy(v => v, StringComparer.Ordinal),
                Mails(dir).Select(m => m.Value).OrderBy(v => v, StringComparer.Ordinal));
            Assert.All(Mails(dir), m => Assert.Equal("wang@selnotec.com", m.Key));

            // Level 0, executor "-1" and an empty department still return true, and the log entry
            // written has an empty action text.
            Assert.True(task.IncLevel(long.Parse(task.ID), 0, "-1", "", "", DateTime.MaxValue, "E001", "只记录"));
            Assert.Equal("", task.GetLog().Last().Action);
        }

        [Fact]
        public void TaskIsQueriedExportedAndCounted()
        {
            CSWork task = NewTask(Unique("查询"));
            // UpdateTile changes the title. UpdateReplyCount brings the new task's reply count to
            // 1.
            task.UpdateTile(task.ID, task.Title + "新");
            task.UpdateReplyCount(task.ID);
            // The comment logged here is found later by GetCommentsByTaskIds, which takes a
            // comma-separated id list. The extra 0 adds no row.
            task.WriteLog(new CSWorkLogInfo(task.ID, "E002", "留言", "请补充照片"));

            // Query and the export methods take a raw SQL condition. LevelStar renders level 1 as
            // one star.
            DataTable dt = task.Query("TaskID = " + task.ID);
            Assert.Equal(task.Title + "新", dt.Rows[0]["Title"]);
            Assert.Equal("★", dt.Rows[0]["LevelStar"]);
            Assert.Equal(1, DatabaseFixture.Scalar("select ReplyCount from OrderTask where TaskID = " + task.ID));
            Assert.Single(task.QueryExist("TaskID = " + task.ID).Rows);
            Assert.Equal("发错颜色", task.TaskQueryCSV("TaskID = " + task.ID).Rows[0]["Problem"]);
            Assert.Equal("客服部", task.QueryForExport("TaskID = " + task.ID).Rows[0]["部门"]);
            Assert.Equal("请补充照片", Column(task.GetCommentsByTaskIds(task.ID + ",0"), "Comment").Single());

            // The statistics are grouped by category. This task has none, so its row has a DBNull
            // CategoryID, and TaskCount is a long. A range starting two days ahead has no rows.
            DataRow stat = task.GetAfterSalesData(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(2)).Rows.Cast<DataRow>().Single(r => r["CategoryID"] == DBNull.Value);
            Assert.True((long)stat["TaskCount"] >= 1);
            Assert.Empty(task.GetAfterSalesData(DateTime.Today.AddDays(2), DateTime.Today.AddDays(3)).Rows);
        }

        [Fact]
        public void TraceIsRecordedAndEnded()
        {
            CSWork task = NewTask(Unique("回访"));
            int id = int.Parse(task.ID);
            // CheckTraceSign is true for a new task and after a trace update. It is false after
            // TaskTraceEnd and for an unknown id.
            Assert.True(task.CheckTraceSign(task.ID));
            task.TaskTraceUpdate(id, 1, new DateTime(2026, 12, 15), "明天再打", "E003");
            Assert.True(task.CheckTraceSign(task.ID));
            task.TaskTraceEnd(id, "客户满意", "E003");
            Assert.False(task.CheckTraceSign(task.ID));
            Assert.False(task.CheckTraceSign("999999999"));
            // Each trace call writes one log entry whose comment is the note passed in.
            Assert.Equal(new[] { "回访:明天再打", "结束回访:客户满意" }, task.GetLog().Skip(1).Select(l => l.Action + ":" + l.Comment));
        }

        [Fact]
        public void CallBackDataSelectsResolvedTasksByCreatorsAndExecutors()
        {
            // One task is created by E001 and one by E002. Both are then given to E003 in CS02.
            CSWork phone = NewTask(Unique("电话"));
            CSWork web = NewTask(Unique("论坛"), "E002");
            foreach (CSWork t in new[] { phone, web })
            {
                t.SetExecutor(t.ID, "E003", "CS02", "E001", "");
            }
            DateTime begin = DateTime.Now.AddDays(-1), end = DateTime.Now.AddDays(1);
            // Before the tasks are resolved, the complaint call-back query finds neither of them.
            Assert.Empty(phone.GetComplainingCallBackData(begin, end, "TaskID in (" + phone.ID + "," + web.ID + ")", "E003").Rows);
            phone.ResolveDirectly(phone.ID, "E003");
            web.ResolveDirectly(web.ID, "E003");

            string ids = "TaskID in (" + phone.ID + "," + web.ID + ")";
            // Each call-back query takes a raw SQL condition plus creator and executor lists. The
            // phone-sale one takes quoted ids, while the others take plain comma-separated ids.
            // Only the E001 task counts as a phone sale, and only the E002 task counts as front
            // service.
            Assert.Equal(new[] { phone.ID }, Column(phone.GetPhoneSaleCallBackData(begin, end, ids, "'E001'", "'E003'"), "TaskID"));
            Assert.Equal(new[] { web.ID }, Column(phone.GetFrontServiceCallBackData(begin, end, ids, "E002", "E003"), "TaskID"));
            Assert.Equal(2, phone.GetSyntheticServiceCallBackData(begin, end, ids, "E001,E002", "E003").Rows.Count);
            // Executor E002 handled neither task, so the web-service query finds none.
            Assert.Empty(phone.GetWebServiceCallBackData(begin, end, ids, "E001,E002", "E002").Rows);
            Assert.Equal(2, phone.GetComplainingCallBackData(begin, end, ids, "E003").Rows.Count);
            // GetFiveComplaintTask counts tasks for the executor given, and an unknown executor
            // gives 0.
            Assert.True(phone.GetFiveComplaintTask("E003") >= 2);
            Assert.Equal(0, phone.GetFiveComplaintTask(Unique("X")));
        }

        [Fact]
        public void DeptGroupsAndTheirEmployeesAreKept()
        {
            CSWork bll = new CSWork();
            // Three department groups are expected in the test database.
            Assert.Equal(new[] { "G01", "G02", "G03" }, Column(bll.GetAllDeptGroup(), "GroupNo"));
            bll.InsertDeptGroupEmployees("E001,E002", "G01", "E003");
            Assert.Equal(new[] { "E001", "E002" }, Column(bll.GetEmployeeNoByGroupNo("G01"), "EmployeeNo"));
            // UpdateDeptGroupEmployees takes ids that are already quoted, unlike insert and
            // delete, which take plain comma lists.
            bll.UpdateDeptGroupEmployees("'E002'", "G02", "E003");
            Assert.Equal("G02", bll.GetDeptGroupEmployeesByEmployeeIds("E002").Rows[0]["GroupNo"]);
            Assert.Equal("在线客服组", bll.GetAllDeptGroupEmployees().Rows.Cast<DataRow>().Single(r => (string)r["EmployeeNo"] == "E002")["GroupName"]);
            // Delete takes the operator last, like insert. The final delete empties the groups
            // used here again.
            bll.DeleteDeptGroupEmployees("E001,E002", "E003");
            Assert.Empty(bll.GetDeptGroupEmployeesByEmployeeIds("E001,E002").Rows);
            bll.InsertDeptGroupEmployees("E001", "G03", "E003");
            Assert.Equal(new[] { "E001" }, Column(bll.GetEmployeeNoByGroupNo("G03"), "EmployeeNo"));
            bll.DeleteDeptGroupEmployees("E001", "E003");
        }

        [Fact]
        public void ClosingAComplaintTaskMarksItsOrder()
        {
            long formCode = NewOrder();
            // The complaint task is tied to the order through formCode.
            int taskId = new MailSendBLL().AddOrderTask(0, "", "投诉", formCode, "态度差", 1, "CS02", "E001", "", "buyer", "买家", "", "", "E003", "", "", "", "", "", 0, null);
            CSWork task = new CSWork();
            // Setting status 4 on the task also writes 4 into the order's TaskStatus.
            task.OrderTaskUpdateStatus(taskId.ToString(), "4");
            Assert.Equal("4", task.GetStatus(taskId.ToString()));
            Assert.Equal(4, DatabaseFixture.Scalar("select TaskStatus from OrderForm where FormCode = '" + formCode + "'"));
            // SearchOrderForm returns the order in its first table and its tasks in the second.
            DataSet order = new MailSendBLL().SearchOrderForm(formCode.ToString());
            Assert.Equal("买家", order.Tables[0].Rows[0]["Addressee"]);
            Assert.Equal(taskId, Convert.ToInt32(order.Tables[1].Rows[0]["TaskID"]));
        }

        // ---------- 异常订单工单 ----------

        [Fact]
        public void ExceptionalOrderTaskIsInsertedAssignedUrgedAndEnded()
        {
            ExceptionalOrderTask bll = new ExceptionalOrderTask();
            long formCode = NewOrder();
            // Insert returns the new task id as a string. An order that does not exist gives an
            // empty string.
            string id = bll.Insert(formCode, OrderTaskInfo.ExceptionalOrderType.AddressError, "地址不全");
            Assert.Equal("", bll.Insert(-1, OrderTaskInfo.ExceptionalOrderType.AddressError, "无此订单"));
            Assert.True(bll.SetExecutor(id, "E005", "E001", "请核对"));
            // Each IncCounter raises ExeCount by one and logs an urge entry.
            bll.IncCounter(long.Parse(id), "E001", "快点");
            bll.IncCounter(long.Parse(id), "E001", "再快点");

            OrderTaskInfo model = bll.GetModel(long.Parse(id));
            Assert.Equal(OrderTaskInfo.ExceptionalOrderType.AddressError, model.TypeID);
            // The title is the type name followed by the form code, and these tasks go to
            // department ST01.
            Assert.Equal("地址错误：" + formCode, model.Title);
            Assert.Equal("ST01", model.ToDept);
            Assert.Equal("E005", model.CurrentExecutor);
            Assert.Equal(2, model.ExeCount);
            Assert.Null(bll.GetModel(999999999));

            // End closes only a matching open task: the wrong type, or a second call after
            // closing, returns false.
            Assert.False(bll.End(formCode, OrderTaskInfo.ExceptionalOrderType.PayError, "E005", "10.0.0.1"));
            Assert.True(bll.End(formCode, OrderTaskInfo.ExceptionalOrderType.AddressError, "E005", "10.0.0.1"));
            Assert.False(bll.End(formCode, OrderTaskInfo.ExceptionalOrderType.AddressError, "E005", "10.0.0.1"));
            DataTable list = bll.ListExceptional("TaskID, TypeName, StatusName", "FormCode = " + formCode);
            Assert.Equal("已解决", list.Rows[0]["StatusName"]);
            Assert.Equal(new[] { "创建异常订单工单", "分配给钱仓管", "催促", "催促", "完结工单" }, Column(bll.ListExceptionalChanges("t.FormCode = " + formCode), "Action"));
            // The fifth log entry, the completion, records the IP passed to End.
            Assert.Equal("10.0.0.1", bll.ListExceptionalChanges("t.FormCode = " + formCode).Rows[4]["IP"]);
        }

        [Fact]
        public void StockDiffTaskIsOpenedOnceClosedAndTimed()
        {
            ExceptionalOrderTask bll = new ExceptionalOrderTask();
            long formCode = NewOrder();
            // IsStockDiff reports whether a stock-difference task exists for the order, open or
            // closed. The two IsValidDiff checks are true only while it is open.
            Assert.False(bll.IsStockDiff(formCode));
            bll.InsertStockDiff(formCode, "缺 XL 码", "E005", "10.0.0.2");
            Assert.True(bll.IsStockDiff(formCode));
            Assert.True(bll.IsValidDiffByFormCode(formCode));
            // The task id is read back through ListExceptional, which takes a column list and a
            // condition.
            long taskId = long.Parse(bll.ListExceptional("TaskID", "FormCode = " + formCode).Rows[0]["TaskID"].ToString());
            Assert.True(bll.IsValidDiffByTaskID(taskId));
            bll.SetExecutor(taskId.ToString(), "E005", "E001", "");

            bll.CloseStockDiff(taskId, "E005", "钱仓管", "10.0.0.2", "已补货");
            Assert.False(bll.IsValidDiffByTaskID(taskId));
            Assert.False(bll.IsValidDiffByFormCode(formCode));
            Assert.True(bll.IsStockDiff(formCode));

            DateTime begin = DateTime.Now.AddDays(-1), end = DateTime.Now.AddDays(1);
            // StatByTime counts by department. CS01 has no such tasks, so its count is 0 but the
            // row is still returned.
            DataRow all = bll.StatByTime(begin, end, "ST01").Tables[0].Rows[0];
            Assert.True((long)all["TaskCount"] >= 1);
            Assert.Equal(0L, bll.StatByTime(begin, end, "CS01").Tables[0].Rows[0]["TaskCount"]);
            // The per-executor rows carry the executor's name next to the executor id.
            DataRow people = bll.StatPeopleByTime(begin, end, "").Tables[0].Rows.Cast<DataRow>().Single(r => Convert.ToString(r["CurrentExecutor"]) == "E005");
            Assert.Equal("钱仓管", people["ExecutorName"]);
        }

        [Fact]
        public void ClosingAnExpressTimeOutUpdatesTheOrderOnlyWhenAsked()
        {
            ExceptionalOrderTask bll = new ExceptionalOrderTask();
            long kept = NewOrder(), updated = NewOrder();
            string first = bll.Insert(kept, OrderTaskInfo.ExceptionalOrderType.ExpressTimeOut, "超时 3 天");
            string second = bll.Insert(updated, OrderTaskInfo.ExceptionalOrderType.ExpressTimeOut, "超时 5 天");
            // Both tasks end in status 4, but only the call passing true writes TaskStatus onto
            // its order. The other order keeps a null TaskStatus.
            bll.CloseExpressTimeOut(long.Parse(first), "E001", "张客服", "10.0.0.3", false);
            bll.CloseExpressTimeOut(long.Parse(second), "E001", "张客服", "10.0.0.3", true);
            Assert.Equal("4", bll.GetStatus(first));
            Assert.Equal("4", bll.GetStatus(second));
            Assert.Equal(DBNull.Value, DatabaseFixture.Scalar("select TaskStatus from OrderForm where FormCode = '" + kept + "'"));
            Assert.Equal(4, DatabaseFixture.Scalar("select TaskStatus from OrderForm where FormCode = '" + updated + "'"));
        }
    }
}
