/*
 * Reads and writes a user's ordering of bank menu entries, which is stored in that user's settings
 * document. Reading returns the stored list, or an empty one when there is none. Writing renumbers
 * the entries of one grouping from 1, in the order the request lists them, adds entries not seen
 * before, and replaces the whole settings document.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dallanix.Data;
using Dallanix.Data.Handlers;
using Dallanix.Data.Models;
using Dallanix.Elasticsearch.Models;
using Dallanix.Logic.Builders;
using Dallanix.Logic.Extensions;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Logic.Models.BankMenu;
using Dallanix.Logic.Models.Report;
using Dallanix.Logic.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Logics
{
    public class BankMenuLogic
    {
        private UserSettingMongoDataHandler _userSettingMongoDataHandler;

        public BankMenuLogic(UserSettingMongoDataHandler userSettingMongoDataHandler)
        {
            _userSettingMongoDataHandler = userSettingMongoDataHandler;
        }


        /// <summary>
        /// Never returns null. When the user has no settings or no sorting list, the result is a
        /// new empty list.
        /// </summary>
        public List<BankMenuSorting> GetBankMenuOrder(long companyId, long userId)
        {
            List<BankMenuSorting> bankMenuSortings = new List<BankMenuSorting>();
            var userSetting = _userSettingMongoDataHandler.FindSettings(companyId, userId);
            if (userSetting != null && userSetting.BankMenuSorting != null)
            {
                bankMenuSortings = userSetting.BankMenuSorting;
            }

            return bankMenuSortings;
        }
        /// <summary>
        /// Returns true in every case, including when no settings exist for the user; in that case
        /// nothing is saved.
        /// </summary>
        public bool SetBankMenuOrder(long companyId, long userId, BankMenuEntriesModel bankMenuItemList)
        {
            var userSetting = _userSettingMongoDataHandler.FindSettings(companyId, userId);
            if (userSetting != null)
            {
                if (userSetting.BankMenuSorting != null)
                {
                    // Orders start at 1 and follow the request order, so a request [B, C] gives B
                    // order 1 and C order 2.
                    int i = 1;
                    // The filter is taken once, before the loop, so entries added inside the loop
                    // are not found again. A request listing an unstored Id twice adds two entries
                    // with orders 1 and 2. Stored entries of this grouping that the request leaves
                    // out keep their old Order.
                    var groupingList = userSetting.BankMenuSorting.Where(m => m.BankMenuGrouping == bankMenuItemList.BankMenuGrouping).ToList();
                    foreach (var menu in bankMenuItemList.BankMenuItems)
                    {
                        var orderMenu = groupingList.Where(m => m.Id == menu.Id).FirstOrDefault();
                        if (orderMenu != null)
                        {
                            orderMenu.Order = i;
                        }
                        else
                        {
                            var newMenu = new BankMenuSorting()
                            {
                                Id = menu.Id,
                                BankMenuGrouping = bankMenuItemList.BankMenuGrouping,
                                Order = i
                            };
                            // New entries are appended to the full list, which holds every
                            // grouping, not just this one.
                            userSetting.BankMenuSorting.Add(newMenu);
                        }
                        i++;
                    }

                    _userSettingMongoDataHandler.ReplaceSettings(userSetting);
                }
                else
                {
                    // With no list yet, every requested item becomes a new entry, numbered in
                    // request order.
                    userSetting.BankMenuSorting = new List<BankMenuSorting>();
                    int i = 1;
                    foreach (var menu in bankMenuItemList.BankMenuItems)
                    {

                        var newMenu = new BankMenuSorting()
                        {
                            Id = menu.Id,
                            BankMenuGrouping = bankMenuItemList.BankMenuGrouping,
                            Order = i
                        };
                        userSetting.BankMenuSorting.Add(newMenu);

                        i++;
                    }

                    _userSettingMongoDataHandler.ReplaceSettings(userSetting);
                }
            }

            return true;
        }

        public bool DeleteBankMenuItemOrder(long companyId, long userId)
        {
            var userSetting = _userSettingMongoDataHandler.FindSettings(companyId, userId);
            return true;
        }

    }
}
