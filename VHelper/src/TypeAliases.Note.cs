// Types that stand in other files under another name: one alias a line, with its evidence.
