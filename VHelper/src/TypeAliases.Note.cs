// Types that stand in other files under another name (helper t1): one alias a line, with its evidence.
